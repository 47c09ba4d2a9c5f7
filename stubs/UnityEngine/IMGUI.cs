// Stand-in for Unity's immediate-mode GUI: OnGUI runs every frame; a button returns true once,
// in the frame after the host's `click` command named its text (TEXT#N: the Nth button of that
// text). Labels are kept for `dump`.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class GUIStyle
	{
		public int fontSize;
		public bool richText;
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; richText = other.richText; } }
	}

	public class GUISkin : Object
	{
		public GUIStyle button = new GUIStyle();
	}

	public static class GUI
	{
		/// <summary>The button and label texts drawn in the last frame, for the host's `dump`.</summary>
		public static readonly List<string> Drawn = new List<string>();
		public static GUISkin skin = new GUISkin();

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
	}
}

namespace UnityEngine.UI
{
	/// <summary>Stand-in for uGUI's Button: only found and enabled by the game.</summary>
	public class Button : MonoBehaviour { public bool interactable = true; }
}
