// Stand-in for Unity's player loop: frames paced by Application.targetFrameRate, Start before the
// first Update, Update, LateUpdate, OnGUI, coroutines, Invoke, delayed destroys, and the scene and
// prefab tables that the host fills (what the scene files and prefabs would give).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>Scenes by name: each builds its root objects.</summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		/// <summary>Prefabs by Resources path: each builds the prefab's object.</summary>
		public static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();
		/// <summary>Where every request goes instead of the host that the code names (GAME_SERVER).</summary>
		public static string ServerAddress;
		/// <summary>The IMGUI button texts that the host's `click` named, pressed in the next frame's OnGUI.</summary>
		public static readonly HashSet<string> ClickedTexts = new HashSet<string>();
		public static int FrameCount { get; private set; }

		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<float, Action>> later = new List<KeyValuePair<float, Action>>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		static float lastFrameTime;
		public static float Now { get { return (float)clock.Elapsed.TotalSeconds; } }

		class InvokeEntry { public MonoBehaviour target; public string method; public float at; public float repeat; }

		/// <summary>Makes an object built under an inactive root a prefab: an asset that stays asleep and is copied by Instantiate.</summary>
		public static GameObject AsPrefab(GameObject root)
		{
			root.isPrefab = true;
			root.activeSelf_ = true;
			return root;
		}

		internal static void Register(MonoBehaviour b) { if (!behaviours.Contains(b)) behaviours.Add(b); }
		internal static void Later(float seconds, Action a) { later.Add(new KeyValuePair<float, Action>(Now + seconds, a)); }

		/// <summary>Builds a scene from the table; without additive, the objects of the scene before go.</summary>
		public static void LoadScene(string name, bool additive)
		{
			Action build;
			if (!Scenes.TryGetValue(name, out build))
			{
				Console.WriteLine("[engine] the scene \"" + name + "\" is not in the host's scene table yet");
				return;
			}
			if (!additive)
				foreach (GameObject g in GameObject.SceneObjects().Where(g => g.transform.parent == null && !g.keep).ToList())
					Object.DestroyImmediate(g);
			build();
			Console.WriteLine("[engine] scene \"" + name + "\" loaded");
		}

		/// <summary>Ends every object, frame task and pending call: a new start in the same process.</summary>
		public static void Reset()
		{
			foreach (GameObject g in GameObject.all.Where(g => g.transform.parent == null).ToList()) Object.DestroyImmediate(g);
			behaviours.Clear();
			later.Clear();
			invokes.Clear();
			PlayerPrefs.Reload();
		}

		/// <summary>Runs one frame.</summary>
		public static void Frame()
		{
			FrameCount++;
			float now = Now;
			Time.deltaTime = FrameCount == 1 ? 0f : now - lastFrameTime;
			lastFrameTime = now;
			Time.time = now;
			behaviours.RemoveAll(b => b.destroyed || !b.live);
			foreach (MonoBehaviour b in behaviours.ToList())
				if (Live(b) && !b.started) { b.started = true; Guard(() => CallByName(b, "Start", null)); }
			foreach (MonoBehaviour b in behaviours.ToList())
				if (Live(b) && b.started) Guard(() => CallByName(b, "Update", null));
			foreach (MonoBehaviour b in behaviours.ToList())
				if (Live(b) && b.started)
					foreach (Routine r in b.routines.ToList())
						if (b.routines.Contains(r)) Guard(() => r.Step());
			foreach (InvokeEntry e in invokes.Where(e => e.at <= now).ToList())
			{
				if (e.repeat >= 0) e.at += Math.Max(e.repeat, 0.001f); else invokes.Remove(e);
				if (Live(e.target)) Guard(() => CallByName(e.target, e.method, null));
			}
			foreach (MonoBehaviour b in behaviours.ToList())
				if (Live(b) && b.started) Guard(() => CallByName(b, "LateUpdate", null));
			GUI.Drawn.Clear();
			foreach (MonoBehaviour b in behaviours.ToList())
				if (Live(b) && b.started) Guard(() => CallByName(b, "OnGUI", null));
			ClickedTexts.Clear();
			Input.EndFrame();
			// Destroys of this frame happen at its end, as in Unity, after every Update of the frame.
			foreach (KeyValuePair<float, Action> l in later.Where(l => l.Key <= Now).ToList())
			{
				later.Remove(l);
				Guard(l.Value);
			}
		}

		/// <summary>Runs frames for the given real seconds, paced by Application.targetFrameRate.</summary>
		public static void Run(float seconds)
		{
			float end = Now + seconds;
			do
			{
				float start = Now;
				Frame();
				int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				int rest = (int)((1f / rate - (Now - start)) * 1000f);
				if (rest > 0) Thread.Sleep(rest);
			}
			while (Now < end);
		}

		/// <summary>Runs frames until the condition holds or the seconds are over; true when it held.</summary>
		public static bool RunUntil(Func<bool> condition, float seconds)
		{
			float end = Now + seconds;
			while (!condition())
			{
				if (Now >= end) return false;
				Run(0f);
			}
			return true;
		}

		/// <summary>What OnApplicationPause would be told by the phone.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in behaviours.ToList())
				if (Live(b)) Guard(() => CallByName(b, "OnApplicationPause", paused));
		}

		static bool Live(MonoBehaviour b) { return b != null && !b.destroyed && b.live; }

		/// <summary>Runs a callback as Unity does: an exception is logged and the frame goes on.</summary>
		public static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e)
			{
				while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				Debug.LogException(e);
			}
		}

		static MethodInfo Find(Type t, string method, object value)
		{
			for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == method && m.GetParameters().Length <= 1).ToArray();
				MethodInfo best = ms.FirstOrDefault(m => m.GetParameters().Length == (value == null ? 0 : 1))
					?? ms.FirstOrDefault();
				if (best != null) return best;
			}
			return null;
		}

		internal static object Invoke(MonoBehaviour b, string method, object value)
		{
			MethodInfo m = Find(b.GetType(), method, value);
			if (m == null) throw new MissingMethodException(b.GetType().Name, method);
			return m.Invoke(b, Arguments(m, value));
		}

		static object[] Arguments(MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0) return new object[0];
			Type pt = ps[0].ParameterType;
			if (value != null && !pt.IsInstanceOfType(value)) value = Convert.ChangeType(value, pt);
			if (value == null && pt.IsValueType) value = Activator.CreateInstance(pt);
			return new[] { value };
		}

		/// <summary>Calls the method of that name (private ones too); a returned IEnumerator runs as a coroutine.</summary>
		internal static bool CallByName(MonoBehaviour b, string method, object value)
		{
			MethodInfo m = Find(b.GetType(), method, value);
			if (m == null) return false;
			object r = m.Invoke(b, Arguments(m, value));
			if (r is IEnumerator) b.StartCoroutine((IEnumerator)r);
			return true;
		}

		internal static void AddInvoke(MonoBehaviour b, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { target = b, method = method, at = Now + time, repeat = repeat });
		}
		internal static void CancelInvokes(MonoBehaviour b, string method)
		{
			invokes.RemoveAll(e => e.target == (object)b && (method == null || e.method == method));
		}

		/// <summary>A coroutine: a stack of enumerators, stepped once a frame while what it waits on is not over.</summary>
		internal class Routine
		{
			readonly MonoBehaviour owner;
			readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
			internal readonly Coroutine handle = new Coroutine();
			object waitingOn;
			float waitUntil;

			internal Routine(MonoBehaviour owner, IEnumerator e)
			{
				this.owner = owner;
				stack.Push(e);
			}

			bool Waiting()
			{
				if (waitingOn is WaitForSeconds) return Now < waitUntil;
				if (waitingOn is Coroutine) return !((Coroutine)waitingOn).done;
				if (waitingOn is WWW) return !((WWW)waitingOn).isDone;
				if (waitingOn is AsyncOperation) return !((AsyncOperation)waitingOn).isDone;
				return false;
			}

			internal void Step()
			{
				if (Waiting()) return;
				waitingOn = null;
				while (stack.Count > 0)
				{
					IEnumerator top = stack.Peek();
					if (!top.MoveNext()) { stack.Pop(); continue; }
					object y = top.Current;
					if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
					waitingOn = y;
					if (y is WaitForSeconds) waitUntil = Now + ((WaitForSeconds)y).seconds;
					return;
				}
				handle.done = true;
				owner.routines.Remove(this);
			}
		}
	}
}
