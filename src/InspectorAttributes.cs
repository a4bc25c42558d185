using System;
using UnityEngine;

/// <summary>
/// Marks a parameterless method returning a string that checks the component in the editor;
/// null means valid, otherwise the text is the error.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class EditorValidateAttribute : Attribute {
}

/// <summary>
/// Marks a parameterless method that the inspector shows as a button.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ButtonAttribute : Attribute {
}

/// <summary>
/// Marks a parameterless method returning a string that the inspector shows while playing.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class RuntimeInfoAttribute : Attribute {
}

/// <summary>
/// Marks a parameterless method returning a string that the inspector shows in edit mode.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class EditorInfoAttribute : Attribute {
}

/// <summary>
/// Draws the field without its label.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class HideLabelAttribute : PropertyAttribute {
}

/// <summary>
/// Shows the field only while the bool field named ConditionalSourceField is true; otherwise it is
/// hidden when HideInInspector is set, else drawn disabled.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ConditionalHideAttribute : PropertyAttribute {
	public string ConditionalSourceField { get; set; } = "";
	public bool HideInInspector;

	public ConditionalHideAttribute(bool hideInInspector) {
		HideInInspector = hideInInspector;
	}
	public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector) {
		ConditionalSourceField = conditionalSourceField;
		HideInInspector = hideInInspector;
	}
}
