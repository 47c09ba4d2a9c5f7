// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour): hierarchy, names, active flags, components and their lifecycle.
// No renderer and no physics: only what the game's code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		readonly int id = nextId++;
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && IsNull(this)); }
		public override int GetHashCode() { return id; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original)
		{
			if (original is GameObject) return ((GameObject)original).Clone();
			if (original is Component)
			{
				Component c = (Component)original;
				GameObject copy = c.gameObject.Clone();
				return copy.GetComponent(c.GetType());
			}
			Object clone = (Object)original.MemberwiseClone();
			clone.destroyed = false;
			return clone;
		}

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float t)
		{
			if (IsNull(o)) return;
			Engine.Later(t, () => DestroyImmediate(o));
		}
		public static void DestroyImmediate(Object o)
		{
			if (IsNull(o)) return;
			if (o is GameObject) ((GameObject)o).DestroyTree();
			else if (o is Component) ((Component)o).DestroyComponent();
			else o.destroyed = true;
		}
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o is Component ? ((Component)o).gameObject : o as GameObject;
			// The root of the tree is marked, so a call on a child keeps its whole hierarchy
			// through non-additive scene loads; Unity honours this call only for root objects or
			// components on them.
			if (go != null) go.transform.root.gameObject.keep = true;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return GameObject.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf_ = true;
		internal bool keep;
		internal bool isPrefab;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			all.Add(this);
			components.Add(new Transform { gameObjectRef = this });
			foreach (Type t in types) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelf_; } }
		public bool activeInHierarchy
		{
			get { return !destroyed && activeSelf_ && (transform.parent == null ? !isPrefab : transform.parent.gameObject.activeInHierarchy); }
		}
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		internal static IEnumerable<GameObject> SceneObjects() { return all.Where(g => !g.destroyed && !g.InPrefab()).ToList(); }
		internal bool InPrefab() { return transform.root.gameObject.isPrefab; }

		public void SetActive(bool value)
		{
			if (activeSelf_ == value) return;
			List<MonoBehaviour> before = LiveBehaviours();
			activeSelf_ = value;
			List<MonoBehaviour> after = LiveBehaviours();
			foreach (MonoBehaviour b in before.Except(after).ToList()) b.Disabled();
			foreach (MonoBehaviour b in after.Except(before).ToList()) b.Enabled();
		}
		internal List<MonoBehaviour> LiveBehaviours()
		{
			if (!activeInHierarchy) return new List<MonoBehaviour>();
			return GetComponentsInChildren<MonoBehaviour>(false).Where(b => b.enabled).ToList();
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObjectRef = this;
			components.Add(c);
			if (c is MonoBehaviour && activeInHierarchy) ((MonoBehaviour)c).Awaken();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}
		static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
		{
			if (g.destroyed || (!includeInactive && !g.activeSelf_)) return;
			found.AddRange(g.components.Where(c => !c.destroyed).OfType<T>());
			foreach (Transform child in g.transform.children.ToList()) Collect(child.gameObject, includeInactive, found);
		}

		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			string[] parts = path.Split('/');
			foreach (GameObject g in SceneObjects())
			{
				if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
				Transform t = g.transform;
				bool fits = true;
				for (int i = parts.Length - 2; i >= 0 && fits; i--)
				{
					t = t.parent;
					fits = t != null && t.name == parts[i];
				}
				if (fits && (!name.StartsWith("/") || t.parent == null)) return g;
			}
			return null;
		}

		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			bool received = false;
			// Every behaviour gets the message here even when the object is inactive; Unity sends
			// no messages to inactive objects.
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
			{
				if (b.destroyed) continue;
				bool found = true;
				Engine.Guard(() => found = Engine.CallByName(b, method, value));
				received |= found;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver on " + name);
		}

		// A new object with the same components and copied field values; references inside the copied tree point at the copies.
		internal GameObject Clone()
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(this, map);
			copy.name = name + "(Clone)";
			foreach (Object o in map.Values.ToList())
				if (o is Component && !(o is Transform)) CopyFields((Component)o, map);
			copy.WakeTree();
			return copy;
		}
		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.activeSelf_ = source.activeSelf_;
			map[source] = copy;
			Transform st = source.transform, ct = copy.transform;
			ct.localPosition = st.localPosition; ct.localScale = st.localScale; ct.localRotation = st.localRotation;
			map[st] = ct;
			foreach (Component c in source.components.Skip(1).Where(c => !c.destroyed))
			{
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObjectRef = copy;
				copy.components.Add(cc);
				map[c] = cc;
				cc.original = c;
			}
			foreach (Transform child in st.children.ToList())
				if (!child.gameObject.destroyed) CloneTree(child.gameObject, map).transform.SetParent(ct, false);
			return copy;
		}

		// What Unity serializes: public or [SerializeField] fields of the game's classes, and every
		// field of the stand-ins' own classes; readonly fields keep the new object's values.
		static IEnumerable<FieldInfo> Serialized(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || t.Assembly == typeof(Object).Assembly))
						yield return f;
		}
		static void CopyFields(Component target, Dictionary<Object, Object> map)
		{
			Component source = target.original;
			if (source is Behaviour) ((Behaviour)target).enabledFlag = ((Behaviour)source).enabledFlag;
			foreach (FieldInfo f in Serialized(source.GetType()))
				f.SetValue(target, Remap(f.GetValue(source), map));
			target.original = null;
		}
		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v == null || v is string || v is Delegate || v.GetType().IsValueType) return v;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : v; }
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			if (v is IList && v.GetType().IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v) l.Add(Remap(e, map));
				return l;
			}
			if (v.GetType().IsSerializable && !(v is IDictionary))
			{
				object copy = Activator.CreateInstance(v.GetType(), true);
				foreach (FieldInfo f in Serialized(v.GetType())) f.SetValue(copy, Remap(f.GetValue(v), map));
				return copy;
			}
			// Anything else, such as a dictionary or a class without [Serializable], is shared by
			// reference with the original; Unity does not serialize such fields, so its copy would
			// hold whatever value its constructor or initializer gives.
			return v;
		}
		internal void WakeTree()
		{
			if (!activeInHierarchy) return;
			foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>(false)) b.Awaken();
		}

		internal void DestroyTree()
		{
			foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyTree();
			List<MonoBehaviour> live = LiveBehaviours();
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
			{
				if (live.Contains(b)) b.Disabled();
				b.Destroyed();
			}
			foreach (Component c in components) c.destroyed = true;
			if (transform.parent != null) transform.parent.children.Remove(transform);
			destroyed = true;
			all.Remove(this);
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		internal GameObject gameObjectRef;
		internal Component original;
		public GameObject gameObject { get { return gameObjectRef; } }
		public Transform transform { get { return gameObjectRef.transform; } }
		public override string name { get { return gameObjectRef.name; } set { gameObjectRef.name = value; } }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string method) { gameObject.SendMessage(method); }
		public void SendMessage(string method, object value) { gameObject.SendMessage(method, value); }
		public void SendMessage(string method, object value, SendMessageOptions options) { gameObject.SendMessage(method, value, options); }

		internal virtual void DestroyComponent()
		{
			MonoBehaviour b = this as MonoBehaviour;
			if (b != null)
			{
				if (gameObject.activeInHierarchy && b.enabled) b.Disabled();
				b.Destroyed();
			}
			destroyed = true;
			gameObject.components.Remove(this);
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentRef;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return parentRef; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 world = position;
			List<MonoBehaviour> before = gameObject.LiveBehaviours();
			if (parentRef != null) parentRef.children.Remove(this);
			parentRef = p;
			if (p != null) p.children.Add(this);
			// Only the world position is kept; Unity's SetParent with worldPositionStays also
			// adjusts the local rotation and scale so that the world rotation and scale stay the
			// same.
			if (worldPositionStays) position = world;
			List<MonoBehaviour> after = gameObject.LiveBehaviours();
			foreach (MonoBehaviour b in before.Except(after).ToList()) b.Disabled();
			foreach (MonoBehaviour b in after.Except(before).ToList()) b.Enabled();
		}
		public Transform root { get { Transform t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }

		public Vector3 position
		{
			// Rotation plays no part: the world position is the parent's position plus the local
			// position scaled by the parent's lossy scale, so a parent at (1,0,0) with scale
			// (2,2,2) and a local (1,0,0) give (3,0,0); Unity also rotates that offset by the
			// parents' rotations.
			get { return parentRef == null ? localPosition : parentRef.position + Vector3.Scale(parentRef.lossyScale, localPosition); }
			set { localPosition = parentRef == null ? value : Vector3.Unscale(value - parentRef.position, parentRef.lossyScale); }
		}
		public Vector3 lossyScale { get { return parentRef == null ? localScale : Vector3.Scale(parentRef.lossyScale, localScale); } }
		/// <summary>
		/// This reads and writes the local rotation; Unity's Transform.eulerAngles is the world
		/// rotation, which differs under a rotated parent.
		/// </summary>
		public Vector3 eulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		/// <summary>
		/// Destroying a Transform here destroys its whole object; Unity refuses to destroy a
		/// Transform and logs an error instead.
		/// </summary>
		internal override void DestroyComponent() { gameObject.DestroyTree(); }
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;
		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (b == null || !gameObject.activeInHierarchy) return;
				if (value) b.Enabled(); else b.Disabled();
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, live;
		internal readonly List<Engine.Routine> routines = new List<Engine.Routine>();

		internal void Awaken()
		{
			if (awoken) return;
			awoken = true;
			Engine.CallByName(this, "Awake", null);
			if (enabled && gameObject.activeInHierarchy && !destroyed) Enabled();
		}
		internal void Enabled()
		{
			if (!awoken) { Awaken(); return; }
			if (live) return;
			live = true;
			Engine.Register(this);
			Engine.CallByName(this, "OnEnable", null);
		}
		internal void Disabled()
		{
			if (!live) return;
			live = false;
			// Coroutines stop on every disable here, including enabled = false; Unity stops them
			// when the object is deactivated or the behaviour is destroyed, but not when only the
			// behaviour is disabled.
			routines.Clear();
			Engine.CallByName(this, "OnDisable", null);
		}
		internal void Destroyed()
		{
			if (awoken) Engine.CallByName(this, "OnDestroy", null);
			routines.Clear();
			Engine.CancelInvokes(this, null);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Engine.Routine r = new Engine.Routine(this, routine);
			routines.Add(r);
			r.Step();
			return r.handle;
		}
		public Coroutine StartCoroutine(string method) { return StartCoroutine((IEnumerator)Engine.Invoke(this, method, null)); }
		public Coroutine StartCoroutine(string method, object value) { return StartCoroutine((IEnumerator)Engine.Invoke(this, method, value)); }

		public void Invoke(string method, float time) { Engine.AddInvoke(this, method, time, -1f); }
	}

	public sealed class Coroutine : YieldInstruction { internal bool done; }
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress is only ever 0 or 1 here; Unity reports intermediate progress while the
		/// operation runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
	}
}
