// Stand-in for Unity's immediate-mode GUI: OnGUI runs every frame; a button returns true once,
// in the frame after the host's `click` command named its text (TEXT#N: the Nth button of that
// text). Labels are kept for `dump`.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState { public Color textColor = Color.white; public Texture2D background; }

	public class GUIStyle
	{
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public bool richText;
		public Font font;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; } }
		public static implicit operator GUIStyle(string name) { return new GUIStyle(); }
	}

	public class GUISkin : Object
	{
		public GUIStyle button = new GUIStyle();
		public GUIStyle label = new GUIStyle();
		public GUIStyle box = new GUIStyle();
	}

	public static class GUI
	{
		/// <summary>The button and label texts drawn in the last frame, for the host's `dump`.</summary>
		public static readonly List<string> Drawn = new List<string>();
		public static GUISkin skin = new GUISkin();
		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static bool enabled = true;
		public static int depth;

		static void Draw(string kind, string text) { Drawn.Add(kind + ": " + text); }

		public static bool Button(Rect r, string text) { return Button(r, text, skin.button); }
		public static bool Button(Rect r, string text, GUIStyle style)
		{
			Draw("button", text);
			// "TEXT#N" names the Nth button of that text in the frame.
			int n = Drawn.Count(d => d == "button: " + text);
			return Engine.ClickedTexts.Remove(text + "#" + n) || (n == 1 && Engine.ClickedTexts.Remove(text));
		}
		public static void Label(Rect r, string text) { Draw("label", text); }
		public static void Label(Rect r, string text, GUIStyle style) { Draw("label", text); }
		public static void Box(Rect r, string text) { Draw("box", text); }
		public static void Box(Rect r, string text, GUIStyle style) { Draw("box", text); }
		public static string TextField(Rect r, string text) { return text; }
		public static string TextField(Rect r, string text, GUIStyle style) { return text; }
	}
}

namespace UnityEngine.UI
{
	/// <summary>Stand-in for uGUI's Button: only found and enabled by the game.</summary>
	public class Button : MonoBehaviour { public bool interactable = true; }
}
