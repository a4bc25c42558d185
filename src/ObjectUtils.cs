using System.Text;
using UnityEngine;

public static class ObjectUtils {
	/// <summary>
	/// The object's name, or "[null]" for a null or destroyed object (as DebugUtils marks null
	/// strings).
	/// </summary>
	public static string ObjectName(Object o) {
		if (o == null) return "[null]";
		return o.name;
	}

	/// <summary>
	/// True only for a reference to an object the engine has destroyed; a plain null reference is
	/// not destroyed.
	/// </summary>
	public static bool IsDestroyed(Object o) {
		return !ReferenceEquals(o, null) && o == null;
	}

	/// <summary>
	/// The component of type T on go, or null when it has none.
	/// </summary>
	public static T GetComponentNoAlloc<T>(this GameObject go) where T : Component {
		return go.GetComponent<T>();
	}

	/// <summary>
	/// The component's hierarchy path from its root object, e.g. "Root/Child/Leaf".
	/// </summary>
	public static string GetFullPathName(this Component component) {
		if (component == null) return "[null]";
		var t = component.transform;
		var sb = new StringBuilder(t.name);
		for (t = t.parent; t != null; t = t.parent) {
			sb.Insert(0, '/');
			sb.Insert(0, t.name);
		}
		return sb.ToString();
	}
}
