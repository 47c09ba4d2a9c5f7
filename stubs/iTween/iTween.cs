// Stand-in for iTween: moves, scales and value tweens over real time (linear), with delay,
// loopType pingPong, onupdate by name with the current value, then oncomplete by name.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	enum Kind { Move, Scale, Value }
	Kind kind;
	Hashtable args;
	float start = -1f, delay, time = 1f;
	Vector3 fromVector, toVector;
	float fromValue, toValue;
	bool pingPong, backward;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[((string)args[i]).ToLowerInvariant()] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }

	/// <summary>Stops every tween on the object.</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) Destroy(t);
	}

	static float Number(Hashtable args, string key, float def) { return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : def; }

	static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		t.args = args;
		t.delay = Number(args, "delay", 0f);
		t.time = Number(args, "time", 1f);
		// Of the loop types, only pingPong is read. Any easetype is ignored, so every tween is
		// linear, unlike iTween's eased default.
		t.pingPong = "pingPong".Equals(args["looptype"] as string, StringComparison.OrdinalIgnoreCase);
		if (kind == Kind.Value)
		{
			t.fromValue = Number(args, "from", 0f);
			t.toValue = Number(args, "to", 0f);
		}
	}

	Vector3 Current { get { return kind == Kind.Move ? transform.localPosition : transform.localScale; } set { if (kind == Kind.Move) transform.localPosition = value; else transform.localScale = value; } }

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		if (start < 0f)
		{
			// Earlier tweens on the object that are still waiting keep their place: this one starts after its delay.
			start = now + delay;
		}
		if (now < start) return;
		if (kind != Kind.Value && fromVector == toVector && toVector == Vector3.zero && args != null)
		{
			fromVector = Current;
			// Only the x, y and z keys are read, always in local space. iTween's position or scale
			// argument and its islocal setting are ignored here.
			toVector = new Vector3(Number(args, "x", fromVector.x), Number(args, "y", fromVector.y), Number(args, "z", fromVector.z));
			args = new Hashtable(args) { { "_started", true } };
		}
		float f = time > 0f ? Mathf.Clamp01((now - start) / time) : 1f;
		float g = backward ? 1f - f : f;
		if (kind == Kind.Value)
		{
			float v = fromValue + (toValue - fromValue) * g;
			string onupdate = args["onupdate"] as string;
			if (onupdate != null) Target("onupdatetarget").SendMessage(onupdate, v, SendMessageOptions.DontRequireReceiver);
		}
		else Current = fromVector + (toVector - fromVector) * g;
		if (f < 1f) return;
		if (pingPong) { backward = !backward; start = now; return; }
		string oncomplete = args["oncomplete"] as string;
		Destroy(this);
		if (oncomplete != null) Target("oncompletetarget").SendMessage(oncomplete, args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
	}

	GameObject Target(string key) { return args[key] as GameObject ?? gameObject; }
}
