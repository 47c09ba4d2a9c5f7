// The typed commands of the host: send, click, type, key, pause, resume, push, drag, wait, dump, quit.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Commands
{
	/// <summary>Runs one command line; false for quit.</summary>
	public static bool Run(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 2);
		string rest = parts.Length > 1 ? parts[1] : "";
		switch (parts[0])
		{
			case "": return true;
			case "quit": return false;
			case "wait":
				Engine.Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
				return true;
			case "dump":
				Console.Write(Dump());
				return true;
			case "send":
				{
					// What the phone does with UnitySendMessage: OBJECT METHOD [ARG].
					string[] p = rest.Split(new[] { ' ' }, 3);
					GameObject target = GameObject.Find(p[0]);
					if (target == null) Console.WriteLine("[host] no object " + p[0]);
					else if (p.Length > 1) target.SendMessage(p[1], p.Length > 2 ? p[2] : null, SendMessageOptions.RequireReceiver);
					return true;
				}
			case "click":
				// An NGUI button, toggle or trigger of that name, else the IMGUI button of that text.
				if (!NGUI.Click(rest)) Engine.ClickedTexts.Add(rest);
				return true;
			case "type":
				{
					string[] p = rest.Split(new[] { ' ' }, 2);
					if (!NGUI.Type(p[0], p.Length > 1 ? p[1] : "")) Console.WriteLine("[host] no input " + p[0]);
					return true;
				}
			case "key":
				// The phone's key (Escape: the back key), down for one frame.
				Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), rest));
				Engine.Run(0f);
				return true;
			case "pause":
			case "resume":
				// Leaving the app and coming back: OnApplicationPause.
				Engine.Pause(parts[0] == "pause");
				return true;
			case "push":
				// The app opened by touching a push notification: the phone holds its id until ClearPushID.
				AndroidJavaObject.Answers["GCMNotification.HasPushID"] = a => true;
				AndroidJavaObject.Answers["GCMNotification.GetPushID"] = a => rest;
				AndroidJavaObject.Answers["GCMNotification.ClearPushID"] = a =>
				{
					AndroidJavaObject.Answers.Remove("GCMNotification.HasPushID");
					AndroidJavaObject.Answers.Remove("GCMNotification.GetPushID");
					return null;
				};
				return true;
			case "drag":
				{
					// A finger's drag: NAME DX (negative: to the left).
					string[] p = rest.Split(' ');
					if (!NGUI.Drag(p[0], float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture))) Console.WriteLine("[host] no object " + p[0]);
					return true;
				}
			default:
				Console.WriteLine("[host] unknown command: " + parts[0]);
				return true;
		}
	}

	/// <summary>The screen as text: the active objects with their labels, sprites and textures, and the IMGUI items.</summary>
	public static string Dump()
	{
		StringBuilder b = new StringBuilder();
		b.Append("[screen] ").Append(Screen.width).Append('x').Append(Screen.height).Append(Screen.fullScreen ? " full " : " window ").AppendLine(Screen.orientation.ToString());
		foreach (GameObject root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject))
			Dump(root.transform, 0, b);
		foreach (string drawn in GUI.Drawn.Distinct()) b.Append("[imgui] ").AppendLine(drawn);
		return b.ToString();
	}

	static void Dump(Transform t, int depth, StringBuilder b)
	{
		if (!t.gameObject.activeInHierarchy) return;
		b.Append(' ', depth * 2).Append(t.name);
		UILabel label = t.GetComponent<UILabel>();
		if (label != null) b.Append(" label=\"").Append(label.text).Append('"');
		UISprite sprite = t.GetComponent<UISprite>();
		if (sprite != null && sprite.spriteName != "") b.Append(" sprite=").Append(sprite.spriteName);
		UITexture texture = t.GetComponent<UITexture>();
		if (texture != null && texture.mainTexture != null) b.Append(" texture=").Append(texture.mainTexture.name).Append(' ').Append(texture.mainTexture.width).Append('x').Append(texture.mainTexture.height);
		if (t.localScale != Vector3.one) b.Append(" scale=").Append(t.localScale.x.ToString("0.##"));
		UIRect rect = t.GetComponent<UIRect>();
		if (rect != null && rect.alpha < 1f) b.Append(" alpha=").Append(rect.alpha.ToString("0.##"));
		UIButton button = t.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) b.Append(" disabled");
		UIToggle toggle = t.GetComponent<UIToggle>();
		if (toggle != null) b.Append(toggle.value ? " on" : " off");
		UIInput input = t.GetComponent<UIInput>();
		if (input != null) b.Append(" input=\"").Append(input.value).Append('"');
		Animator animator = t.GetComponent<Animator>();
		if (animator != null)
		{
			b.Append(" [animator ").Append(animator.State);
			foreach (string key in animator.Parameters.Keys.OrderBy(k => k)) b.Append(' ').Append(key).Append('=').Append(animator.Parameters[key]);
			b.Append(']');
		}
		foreach (AudioSource audio in t.GetComponents<AudioSource>())
		{
			b.Append(" [audio ").Append(audio.clip != null ? audio.clip.name : "-").Append(audio.isPlaying ? " playing" : " stopped");
			b.Append(" vol=").Append(audio.volume.ToString("0.##"));
			if (audio.Played.Count > 0) b.Append(" last=").Append(audio.Played[audio.Played.Count - 1]);
			b.Append(']');
		}
		b.AppendLine();
		foreach (Transform child in t) Dump(child, depth + 1, b);
	}
}
