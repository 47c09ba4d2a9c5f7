// Stand-in for NGUI: widgets keep their values; tweens run over real time and fire onFinished;
// EventDelegate calls its target's method by name (private ones too) with its parameters;
// UIButton, UIToggle, UIInput and UIEventTrigger fire their delegates when the host clicks or
// types into them (NGUI.Click / NGUI.Type); a drag moves a scroll view (NGUI.Drag). No drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AnimationOrTween;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[Serializable]
	public class Parameter
	{
		public Object obj;
		public string field;
		public object directValue;
		public Parameter() { }
		public Parameter(Object obj, string field) { this.obj = obj; this.field = field; }
		public Parameter(object value) { directValue = value; }
		public object value
		{
			get
			{
				if (directValue != null) return directValue;
				if (obj == null || string.IsNullOrEmpty(field)) return obj;
				object o = obj;
				FieldInfo f = o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null) return f.GetValue(o);
				PropertyInfo p = o.GetType().GetProperty(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				return p != null ? p.GetValue(o, null) : null;
			}
			set { directValue = value; }
		}
	}

	MonoBehaviour mTarget;
	string mMethodName;
	Callback callback;
	Parameter[] parameterList;
	public bool oneShot;

	public EventDelegate() { }
	public EventDelegate(Callback call) { callback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	public MonoBehaviour target
	{
		get { return mTarget != null ? mTarget : callback != null ? callback.Target as MonoBehaviour : null; }
		set { mTarget = value; callback = null; parameterList = null; }
	}

	public Parameter[] parameters
	{
		get
		{
			if (parameterList == null)
			{
				MethodInfo m = Method();
				parameterList = m == null ? new Parameter[0] : m.GetParameters().Select(p => new Parameter()).ToArray();
			}
			return parameterList;
		}
	}

	MethodInfo Method()
	{
		if (callback != null) return callback.Method;
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == mMethodName);
			if (m != null) return m;
		}
		return null;
	}

	public bool Execute()
	{
		if (callback != null)
		{
			if (callback.Target is Object && !(Object)callback.Target) return false;
			callback();
			return true;
		}
		if (!mTarget) return false;
		MethodInfo m = Method();
		if (m == null) { Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName); return false; }
		ParameterInfo[] ps = m.GetParameters();
		object[] args = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++)
		{
			object v = i < parameters.Length ? parameters[i].value : null;
			if (v != null && !ps[i].ParameterType.IsInstanceOfType(v)) v = Convert.ChangeType(v, ps[i].ParameterType);
			if (v == null && ps[i].ParameterType.IsValueType) v = Activator.CreateInstance(ps[i].ParameterType);
			args[i] = v;
		}
		m.Invoke(mTarget, args);
		return true;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToList())
		{
			if (d == null) continue;
			d.Execute();
			if (d.oneShot) list.Remove(d);
		}
	}
	public static EventDelegate Set(List<EventDelegate> list, Callback call) { list.Clear(); EventDelegate d = new EventDelegate(call); list.Add(d); return d; }
	public static void Set(List<EventDelegate> list, EventDelegate del) { list.Clear(); if (del != null) list.Add(del); }
	public static EventDelegate Add(List<EventDelegate> list, Callback call) { return Add(list, call, false); }
	/// <summary>
	/// Both Add forms here append every time, even a delegate equal to one already in the list,
	/// unlike NGUI's Add, which leaves the list as it is when an equal delegate is there.
	/// </summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback call, bool oneShot) { EventDelegate d = new EventDelegate(call) { oneShot = oneShot }; list.Add(d); return d; }
	public static void Add(List<EventDelegate> list, EventDelegate del) { Add(list, del, del != null && del.oneShot); }
	public static void Add(List<EventDelegate> list, EventDelegate del, bool oneShot)
	{
		if (del == null) return;
		EventDelegate d = new EventDelegate { mTarget = del.mTarget, mMethodName = del.mMethodName, callback = del.callback, parameterList = del.parameterList, oneShot = oneShot };
		list.Add(d);
	}
}

/// <summary>The host's hands on NGUI: a click or typed text reaches the widget's delegates.</summary>
public static class NGUI
{
	/// <summary>Clicks the active button, toggle or event trigger named so; false when none is there.</summary>
	public static bool Click(string name)
	{
		GameObject g = Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).FirstOrDefault(o => o.name == name && (o.GetComponent<UIButton>() != null || o.GetComponent<UIToggle>() != null || o.GetComponent<UIEventTrigger>() != null));
		if (g == null) return false;
		UIToggle toggle = g.GetComponent<UIToggle>();
		if (toggle != null) toggle.value = toggle.group != 0 ? true : !toggle.value;
		UIButton button = g.GetComponent<UIButton>();
		if (button != null && button.isEnabled) { UIButton.current = button; EventDelegate.Execute(button.onClick); UIButton.current = null; }
		UIEventTrigger trigger = g.GetComponent<UIEventTrigger>();
		if (trigger != null)
		{
			EventDelegate.Execute(trigger.onPress);
			EventDelegate.Execute(trigger.onRelease);
			EventDelegate.Execute(trigger.onClick);
		}
		g.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>
	/// A finger's drag of dx on the active object named so: its OnDragStart, its scroll view moved
	/// by dx (the panel's clip offset against it) unless the view is off, then its OnDragEnd.
	/// </summary>
	public static bool Drag(string name, float dx)
	{
		GameObject g = GameObject.Find(name);
		if (g == null) return false;
		g.SendMessage("OnDragStart", null, SendMessageOptions.DontRequireReceiver);
		UIScrollView view = g.GetComponentInChildren<UIScrollView>();
		if (view != null && view.enabled)
		{
			view.transform.localPosition += new Vector3(dx, 0);
			view.panel.clipOffset -= new Vector2(dx, 0);
		}
		g.SendMessage("OnDragEnd", null, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>Types the text into the active input named so and submits it.</summary>
	public static bool Type(string name, string text)
	{
		UIInput input = Object.FindObjectsOfType<UIInput>().FirstOrDefault(i => i.name == name);
		if (input == null) return false;
		input.value = text;
		input.Submit();
		return true;
	}
}

public class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;
	}
	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();
	public virtual float alpha { get; set; } = 1f;
	/// <summary>
	/// These anchor and invalidation calls do nothing here, unlike NGUI, where they place the rect
	/// against its anchor targets and mark it for redraw, so anchors set on a rect never move it in
	/// this stub.
	/// </summary>
	public void Update() { }
	public void UpdateAnchors() { }
	public void ResetAnchors() { }
	public void Invalidate(bool includeChildren) { }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public int depth;
	public override float alpha { get { return color.a; } set { color.a = value; } }
	public virtual Texture mainTexture { get; set; }
	public Material material;
	public bool autoResizeBoxCollider;
	/// <summary>
	/// MakePixelPerfect and ResizeCollider are empty here, unlike NGUI's, which snap the widget to
	/// whole pixels and fit its box collider to its size.
	/// </summary>
	public virtual void MakePixelPerfect() { }
	public void ResizeCollider() { }
	public void SetRect(float x, float y, float w, float h) { width = (int)w; height = (int)h; transform.localPosition = new Vector3(x, y); }
}

public class UILabel : UIWidget
{
	public string text = "";
	public int fontSize = 20;
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
	public Texture texture { get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; } }
}

public class UISprite : UIWidget
{
	public string spriteName = "";
	public UIAtlas atlas;
	public float fillAmount = 1f;
	/// <summary>The atlas entry of the sprite: its size is the widget's own here.</summary>
	public UISpriteData GetAtlasSprite() { return new UISpriteData { name = spriteName, width = width, height = height }; }
}

public class UISpriteData { public string name; public int width; public int height; }

public class UITexture : UIWidget
{
	Texture texture;
	public Rect uvRect = new Rect(0, 0, 1, 1);
	public override Texture mainTexture { get { return texture; } set { texture = value; } }
	public override void MakePixelPerfect() { if (texture != null) { width = texture.width; height = texture.height; } }
}

public class UIPanel : UIRect
{
	float panelAlpha = 1f;
	public override float alpha { get { return panelAlpha; } set { panelAlpha = Mathf.Clamp01(value); } }
	public int depth;
	public int sortingOrder;
	public Vector2 clipOffset;
	public Vector4 baseClipRegion;
	public Vector2 clipSoftness;
	public Vector2 GetViewSize() { return new Vector2(baseClipRegion.z > 0 ? baseClipRegion.z : Screen.width, baseClipRegion.w > 0 ? baseClipRegion.w : Screen.height); }
	public float width { get { return baseClipRegion.z; } }
	public float height { get { return baseClipRegion.w; } }
}

public struct Vector4
{
	public float x, y, z, w;
	public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 1136;
	public int minimumHeight = 1136;
}

public class UIButton : MonoBehaviour
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string normalSprite;
	bool enabledButton = true;
	/// <summary>
	/// The enabled flag here is only a field, unlike NGUI's isEnabled, which reads and switches the
	/// button's collider, so setting it here leaves any collider as it was.
	/// </summary>
	public bool isEnabled { get { return enabledButton && enabled; } set { enabledButton = value; } }
	/// <summary>
	/// SetState does nothing here, unlike NGUI's, which changes the button's color and sprite to
	/// the given state.
	/// </summary>
	public void SetState(int state, bool immediate) { }
}

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public int group;
	public bool startsActive;
	bool state;
	bool initialized;
	public bool value
	{
		get { return initialized ? state : startsActive; }
		set
		{
			bool was = value_();
			initialized = true;
			state = value;
			if (value && group != 0)
				foreach (UIToggle other in Object.FindObjectsOfType<UIToggle>())
					if (other != this && other.group == group && other.value) other.value = false;
			if (was == value) return;
			UIToggle before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}
	bool value_() { return initialized ? state : startsActive; }
	public void Set(bool v) { value = v; }
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public UILabel label;
	string text = "";
	public string value
	{
		get { return text; }
		set
		{
			if (text == value) return;
			text = value ?? "";
			if (label != null) label.text = text;
			UIInput before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}
	public void Submit()
	{
		UIInput before = current;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = before;
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;
	public bool hideInactive = true;
	/// <summary>Lays the active children out in cells, row by row.</summary>
	public void Reposition()
	{
		int i = 0;
		foreach (Transform t in transform)
		{
			if (hideInactive && !t.gameObject.activeSelf) continue;
			int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, 0);
			i++;
		}
	}
}

public class UIScrollBar : MonoBehaviour
{
	public float value;
	public List<EventDelegate> onChange = new List<EventDelegate>();
}

public class UIScrollView : MonoBehaviour
{
	public UIPanel panel { get { return GetComponent<UIPanel>(); } }
	/// <summary>
	/// Only the object's local position is zeroed here and the panel's clip offset is left as it
	/// is, unlike NGUI's ResetPosition, which moves the view to the start of its content and shifts
	/// the clip offset with it.
	/// </summary>
	public void ResetPosition() { transform.localPosition = Vector3.zero; }
}

/// <summary>Moves its panel to a target (at once: no physics of the spring), then turns itself off.</summary>
public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	void Update()
	{
		// The panel's clip offset moves against its object, as NGUI keeps what it shows in place.
		Vector3 moved = target - transform.localPosition;
		transform.localPosition = target;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) p.clipOffset -= (Vector2)moved;
		enabled = false;
	}
}

/// <summary>Runs from its start to its end over duration (real seconds, after delay), then fires onFinished.</summary>
public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public float delay;
	public int tweenGroup;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float factor;
	float startTime = -1f;

	/// <summary>
	/// A tween here plays a single forward run, with no style, curve, Play or reverse, unlike
	/// NGUI's tweens, which can loop or ping-pong and shape the factor with an animation curve.
	/// </summary>
	void Update()
	{
		float now = Time.realtimeSinceStartup;
		if (startTime < 0f) startTime = now + delay;
		if (now < startTime) return;
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		factor += step;
		bool ended = factor >= 1f;
		factor = Mathf.Clamp01(factor);
		Sample(factor, ended);
		if (!ended) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
	}
	public void Sample(float f, bool isFinished) { OnUpdate(Mathf.Clamp01(f), isFinished); }
	protected abstract void OnUpdate(float f, bool isFinished);

	public void ResetToBeginning()
	{
		startTime = -1f;
		factor = 0f;
		Sample(factor, false);
	}
	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }
	public void SetOnFinished(EventDelegate del) { EventDelegate.Set(onFinished, del); }
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	public float value
	{
		get { UIRect r = GetComponent<UIRect>(); return r != null ? r.alpha : alphaValue; }
		set { alphaValue = value; UIRect r = GetComponent<UIRect>(); if (r != null) r.alpha = value; }
	}
	float alphaValue = 1f;
	protected override void OnUpdate(float f, bool isFinished) { value = from + (to - from) * f; }
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }
	protected override void OnUpdate(float f, bool isFinished) { value = from + (to - from) * f; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }
	protected override void OnUpdate(float f, bool isFinished) { value = from + (to - from) * f; }
}

public class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;
	public int value { get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.height : 0; } set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.height = value; } }
	protected override void OnUpdate(float f, bool isFinished) { value = Mathf.RoundToInt(from + (to - from) * f); }
}
