// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, styles, Event, Font, Screen); what is drawn is recorded, not rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum EventType {
		MouseDown = 0, Repaint = 7, Layout = 8
	}

	public class Event {
		public static Event current { get; set; }

		public EventType type { get; set; }

		public Event() { type = EventType.Layout; }

		internal static void ResetState() { current = null; }
	}

	public static class Screen {
		/// <summary>
		/// Fixed in this stub, whereas Unity reports the size of the actual window or display.
		/// </summary>
		static int screenWidth = 1920;
		static int screenHeight = 1080;

		public static int width { get { return screenWidth; } }
		public static int height { get { return screenHeight; } }
		public static bool fullScreen { get; set; } = true;

		internal static void ResetState() {
			screenWidth = 1920;
			screenHeight = 1080;
			fullScreen = true;
		}
	}

	public enum FontStyle { Normal = 0 }

	public enum TextAnchor { UpperLeft, UpperCenter, MiddleCenter }

	public class Font : Object {
		public int fontSize { get; set; }

		public Font() { }
	}

	public class GUIContent {
		public string text { get; set; }
		public string tooltip { get; set; }

		public GUIContent(string text) { this.text = text; tooltip = ""; }
	}

	public class GUIStyleState {
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	public sealed class RectOffset {
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}

	public class GUIStyle {
		public string name { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; } = true;
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public RectOffset padding { get; set; } = new RectOffset();
		public RectOffset margin { get; set; } = new RectOffset();

		public GUIStyle() { }

		public GUIStyle(GUIStyle other) {
			name = other.name;
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			richText = other.richText;
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
		}

		// Plain text metrics: the size of a character cell follows the font size (13 when none is set).
		public Vector2 CalcSize(GUIContent content) {
			int size = fontSize > 0 ? fontSize : (font != null && font.fontSize > 0 ? font.fontSize : 13);
			string text = content == null || content.text == null ? "" : content.text;
			string[] lines = text.Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Math.Max(longest, line.Length);
			// Unlike Unity, which measures each glyph of the font, every character counts as 0.6
			// of the size: 10 characters at the default 13 give 78 wide, and each line is
			// ceil(16.9) = 17 high, before padding.
			float w = Mathf.Ceil(longest * size * 0.6f) + padding.horizontal;
			float h = lines.Length * Mathf.Ceil(size * 1.3f) + padding.vertical;
			return new Vector2(w, h);
		}

		public override string ToString() { return "GUIStyle '" + name + "'"; }
	}

	public sealed class GUISkin : ScriptableObject {
		public GUIStyle box { get; set; }
		public GUIStyle label { get; set; }
		public GUIStyle button { get; set; }
		public GUIStyle textField { get; set; }
		public GUIStyle window { get; set; }

		public GUISkin() {
			box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter, padding = new RectOffset(6, 6, 6, 6), margin = new RectOffset(4, 4, 4, 4) };
			box.normal.textColor = new Color(0.8f, 0.8f, 0.8f, 1f);
			label = new GUIStyle { name = "label", wordWrap = true, padding = new RectOffset(2, 2, 1, 2), margin = new RectOffset(4, 4, 2, 2) };
			label.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1f);
			button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter, padding = new RectOffset(6, 6, 3, 3), margin = new RectOffset(4, 4, 3, 3) };
			textField = new GUIStyle { name = "textfield", padding = new RectOffset(3, 3, 1, 2), margin = new RectOffset(4, 4, 2, 2) };
			window = new GUIStyle { name = "window", padding = new RectOffset(8, 8, 18, 8) };
		}
	}

	// One GUI draw as recorded by the stand-in: kind is "Label", "Box" or "DrawTexture".
	public sealed class GUIDrawCall {
		public string kind;
		public Rect rect;
		public string text;
		public Texture texture;
		public GUIStyle style;
		public int frame;

		public override string ToString() { return kind + " " + rect + " '" + text + "'"; }
	}

	public static class GUI {
		const int MaxRecorded = 100000;
		static readonly List<GUIDrawCall> drawn = new List<GUIDrawCall>();
		static GUISkin currentSkin;

		public static GUISkin skin {
			get {
				if (currentSkin == null) currentSkin = ScriptableObject.CreateInstance<GUISkin>();
				return currentSkin;
			}
			set { currentSkin = value; }
		}

		/// <summary>
		/// Stored but never applied, whereas Unity tints every GUI draw by this colour; recorded
		/// draws carry no tint.
		/// </summary>
		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }

		// Stand-in only: every draw since Engine.Reset, oldest first.
		public static IReadOnlyList<GUIDrawCall> Drawn { get { return drawn; } }

		public static void DrawTexture(Rect position, Texture image) { Record("DrawTexture", position, null, image, null); }

		// Draws are only made while repainting, as in Unity; a call outside any GUI event (a direct test call) is recorded too.
		internal static GUIDrawCall Record(string kind, Rect rect, string text, Texture texture, GUIStyle style) {
			if (Event.current != null && Event.current.type != EventType.Repaint) return null;
			var call = new GUIDrawCall { kind = kind, rect = rect, text = text, texture = texture, style = style, frame = Time.frameCount };
			if (drawn.Count >= MaxRecorded) drawn.RemoveRange(0, MaxRecorded / 2);
			drawn.Add(call);
			return call;
		}

		internal static void ResetState() {
			drawn.Clear();
			currentSkin = null;
			color = Color.white;
			enabled = true;
			depth = 0;
			GUILayout.ResetState();
		}
	}

	/// <summary>
	/// Carries nothing, and the layout never reads the options passed in, so the sizes that Unity's
	/// options fix or stretch are left as CalcSize gives them.
	/// </summary>
	public sealed class GUILayoutOption { }

	// Lays out in one pass: each group places its entries one after another, left to right or top to bottom, from the screen's top left.
	public static class GUILayout {
		sealed class Group {
			public bool horizontal;
			public Rect rect;
			public Vector2 cursor;
			public GUIDrawCall background;
		}

		static readonly List<Group> groups = new List<Group>();
		static Group root;
		static Event rootEvent;
		static int rootFrame = -1;

		public static void BeginHorizontal(params GUILayoutOption[] options) { Begin(true, null, options); }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { Begin(false, style, options); }
		public static void EndHorizontal() { End(true); }
		public static void EndVertical() { End(false); }

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) {
			// wordWrap is not applied here: a long label keeps its one-line width, whereas Unity
			// wraps it to the width the layout gives it.
			GUI.Record("Label", Place(style.CalcSize(new GUIContent(text)), options), text, null, style);
		}

		// A new GUI event (or frame) starts a new layout at the top left; groups left open by an earlier one are dropped.
		static Group Current() {
			if (root == null || rootEvent != Event.current || rootFrame != Time.frameCount) {
				groups.Clear();
				root = new Group { horizontal = false };
				rootEvent = Event.current;
				rootFrame = Time.frameCount;
			}
			return groups.Count > 0 ? groups[groups.Count - 1] : root;
		}

		static Rect Place(Vector2 size, GUILayoutOption[] options) {
			Group group = Current();
			// Style margins are not added between entries, unlike Unity's layout, so neighbours
			// touch: labels 30 and 40 high in the root group sit at y 0 and y 30.
			var rect = new Rect(group.rect.x + group.cursor.x, group.rect.y + group.cursor.y, size.x, size.y);
			if (group.horizontal) {
				group.cursor.x += size.x;
				group.rect.height = Math.Max(group.rect.height, group.cursor.y + size.y);
				group.rect.width = group.cursor.x;
			} else {
				group.cursor.y += size.y;
				group.rect.width = Math.Max(group.rect.width, group.cursor.x + size.x);
				group.rect.height = group.cursor.y;
			}
			return rect;
		}

		static void Begin(bool horizontal, GUIStyle style, GUILayoutOption[] options) {
			Group parent = Current();
			var group = new Group { horizontal = horizontal };
			group.rect = new Rect(parent.rect.x + parent.cursor.x, parent.rect.y + parent.cursor.y, 0f, 0f);
			if (style != null) {
				group.cursor = new Vector2(style.padding.left, style.padding.top);
				// The style's background is drawn over the whole group; its rect is known at the End call.
				group.background = GUI.Record("Box", group.rect, "", style.normal.background, style);
			}
			groups.Add(group);
		}

		static void End(bool horizontal) {
			Current();
			if (groups.Count == 0 || groups[groups.Count - 1].horizontal != horizontal)
				throw new ArgumentException("GUILayout: Mismatched LayoutGroup." + (horizontal ? "EndHorizontal" : "EndVertical"));
			Group group = groups[groups.Count - 1];
			groups.RemoveAt(groups.Count - 1);
			var size = new Vector2(group.rect.width, group.rect.height);
			if (group.background != null && group.background.style != null) {
				size.x += group.background.style.padding.right;
				size.y += group.background.style.padding.bottom;
			}
			Rect rect = Place(size, null);
			if (group.background != null) group.background.rect = rect;
		}

		internal static void ResetState() {
			groups.Clear();
			root = null;
			rootEvent = null;
			rootFrame = -1;
		}
	}
}
