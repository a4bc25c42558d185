// Stand-in for the Unity engine: the attributes the scripts put on their classes and fields.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public abstract class PropertyAttribute : Attribute { }

	public sealed class HeaderAttribute : PropertyAttribute {
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	public sealed class TooltipAttribute : PropertyAttribute {
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	public sealed class RangeAttribute : PropertyAttribute {
		public readonly float min;
		public readonly float max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	public sealed class MinAttribute : PropertyAttribute {
		public readonly float min;
		public MinAttribute(float min) { this.min = min; }
	}

	public sealed class TextAreaAttribute : PropertyAttribute { }

	public sealed class HideInInspector : Attribute { }

	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;
		/// <summary>
		/// Unity's RequireComponent also has constructors that take two or three types; this stub
		/// accepts only one.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public sealed class CreateAssetMenuAttribute : Attribute {
		public string fileName { get; set; }
		public string menuName { get; set; }
		public int order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

	public interface ISerializationCallbackReceiver {
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public enum ThreadPriority { Low = 0, Normal = 2 }
}
