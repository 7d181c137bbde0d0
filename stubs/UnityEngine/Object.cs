// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour (state and life cycle only).
#pragma warning disable SYSLIB0050 // IsSerializable / IsNotSerialized mirror Unity's [Serializable] / [NonSerialized] rules
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
	static int nextId;
	readonly int id = ++nextId;
	string objName = "";
	internal bool destroyed;
	public virtual string name { get => objName; set => objName = value; }
	public int GetInstanceID() => id;
	/// <summary>
	/// Uses the short type name, so a GameObject named Cube prints as "Cube (GameObject)", while
	/// Unity prints "Cube (UnityEngine.GameObject)".
	/// </summary>
	public override string ToString() => name + " (" + GetType().Name + ")";
	public override bool Equals(object o) => o is Object u ? this == u : o == null && !this;
	public override int GetHashCode() => id;

	static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
	public static implicit operator bool(Object o) => !Dead(o);
	public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : ReferenceEquals(a, b); }
	public static bool operator !=(Object a, Object b) => !(a == b);

	public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false, null);
	public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false, null);
	public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Instantiate(original, parent, worldPositionStays, null);
	/// <summary>
	/// The rotation argument is ignored in this overload and the next one, so the clone keeps the
	/// source's local angles, while Unity sets the clone to the given rotation.
	/// </summary>
	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, true, position);
	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Instantiate(original, parent, true, position);

	static T Instantiate<T>(T original, Transform parent, bool stays, Vector3? pos) where T : Object
	{
		if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
		GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
		if (srcGo == null) return Cloner.CloneAsset(original);
		Engine.Suspend();
		try
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = Cloner.CloneTree(srcGo, map);
			copy.name = srcGo.name + "(Clone)";
			if (parent != null) copy.transform.SetParent(parent, stays);
			if (pos.HasValue) copy.transform.position = pos.Value;
			Cloner.FixFields(map);
			return (T)map[original];
		}
		finally { Engine.Resume(); }
	}

	public static void Destroy(Object obj) => Destroy(obj, 0f);
	public static void Destroy(Object obj, float t) { if (obj) Engine.destroyQueue.Add((obj, Time.time + t)); }
	public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
	public static void DontDestroyOnLoad(Object obj)
	{
		var go = obj as GameObject ?? (obj as Component)?.gameObject;
		if (go) go.transform.root.gameObject.dontDestroy = true;
	}
	public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
	public static Object FindObjectOfType(Type t) => FindObjectsOfType<Object>().FirstOrDefault(t.IsInstanceOfType);
	public static Object[] FindObjectsOfType(Type t) => FindObjectsOfType<Object>().Where(t.IsInstanceOfType).ToArray();
	public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
		Engine.objects.Where(g => g && (includeInactive || g.activeInHierarchy)).SelectMany(g => g.comps.OfType<T>())
			.Concat(Engine.objects.OfType<T>().Where(g => includeInactive || ((GameObject)(Object)g).activeInHierarchy)).Where(c => c).ToArray();
}

public sealed class GameObject : Object
{
	internal readonly List<Component> comps = new List<Component>();
	internal bool self = true, dontDestroy;
	/// <summary>
	/// Any string can be stored as the tag in this stub, while Unity rejects a tag that is not
	/// defined in the project's tag list with an error.
	/// </summary>
	public string tag = "Untagged";
	public int layer;
	public Transform transform { get; }
	public GameObject() : this("New Game Object") { }
	public GameObject(string name)
	{
		this.name = name;
		// Every GameObject gets a RectTransform here, even outside UI, while a new GameObject in
		// Unity has a plain Transform.
		transform = new RectTransform();
		transform.go = this;
		comps.Add(transform);
		Engine.objects.Add(this);
	}
	public GameObject gameObject => this;
	public bool activeSelf => self;
	public bool activeInHierarchy => self && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
	public void SetActive(bool value) { if (self != value) Engine.ChangeActive(this, () => self = value); }

	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
	public Component AddComponent(Type type)
	{
		var c = (Component)Activator.CreateInstance(type, true);
		c.go = this;
		comps.Add(c);
		Engine.Register(c);
		return c;
	}
	public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault(c => (c as Object));
	public Component GetComponent(Type t) => comps.FirstOrDefault(c => c && t.IsInstanceOfType(c));
	public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
	public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
	public T[] GetComponentsInChildren<T>(bool includeInactive = false)
	{
		var list = new List<T>();
		void Walk(GameObject g)
		{
			if (!g || !(includeInactive || g.activeInHierarchy)) return;
			list.AddRange(g.comps.OfType<T>().Where(c => (c as Object)));
			foreach (var ch in g.transform.children.ToArray()) Walk(ch.gameObject);
		}
		Walk(this);
		return list.ToArray();
	}
	/// <summary>
	/// The name must match exactly, so a path such as "Parent/Child" finds nothing here, while
	/// Unity's GameObject.Find treats a name with '/' as a hierarchy path.
	/// </summary>
	public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
}

public class Component : Object
{
	internal GameObject go;
	public GameObject gameObject => go;
	public Transform transform => go?.transform;
	public override string name { get => go?.name; set { if (go != null) go.name = value; } }
	public string tag { get => go.tag; set => go.tag = value; }
	public T GetComponent<T>() => go.GetComponent<T>();
	public Component GetComponent(Type t) => go.GetComponent(t);
	public T[] GetComponents<T>() => go.GetComponents<T>();
	public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
	internal bool on = true;
	public bool enabled { get => on; set { if (on != value) { on = value; Engine.Refresh(this); } } }
	public bool isActiveAndEnabled => on && go != null && go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
	internal bool awoken, live, started;
	public static void print(object message) => Debug.Log(message);

	public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
	public Coroutine StartCoroutine(string methodName, object value = null)
	{
		var m = Engine.FindMethod(GetType(), methodName);
		if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
		var r = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
		return Engine.StartCoroutine(this, r, methodName);
	}
	public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.coroutines) if (c.owner == this && c.routine == routine) c.done = true; }
	public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
	public void StopCoroutine(string methodName) { foreach (var c in Engine.coroutines) if (c.owner == this && c.method == methodName) c.done = true; }
	public void StopAllCoroutines() { foreach (var c in Engine.coroutines) if (c.owner == this) c.done = true; }

	public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, rate = -1 });
	public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, rate = repeatRate });
	public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);
	public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
	public bool IsInvoking() => Engine.invokes.Any(i => i.owner == this);
	public bool IsInvoking(string methodName) => Engine.invokes.Any(i => i.owner == this && i.method == methodName);
}

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

// Instantiate: copy of a GameObject tree; serialized fields copied, references into the tree re-pointed at the copies.
static class Cloner
{
	internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
	{
		var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, self = src.self };
		map[src] = g;
		var st = src.transform; var dt = (RectTransform)g.transform;
		map[st] = dt;
		dt.localPos = st.localPos; dt.localScale = st.localScale; dt.localEulerAngles = st.localEulerAngles; dt.sizeDelta = ((RectTransform)st).sizeDelta;
		foreach (var c in src.comps)
		{
			if (c is Transform || !c) continue;
			var n = (Component)Activator.CreateInstance(c.GetType(), true);
			n.go = g; g.comps.Add(n);
			if (c is Behaviour b) ((Behaviour)n).on = b.on;
			map[c] = n;
		}
		foreach (var ch in st.children.ToArray())
		{
			var cg = CloneTree(ch.gameObject, map);
			cg.transform.SetParent(dt, false);
		}
		return g;
	}

	internal static void FixFields(Dictionary<Object, Object> map)
	{
		foreach (var kv in map.ToArray())
			if (kv.Key is Component c && !(c is Transform))
			{
				foreach (var f in Fields(c.GetType(), typeof(Component))) f.SetValue(kv.Value, Copy(f.GetValue(c), map, 0));
				Engine.Register((Component)kv.Value);
			}
	}

	internal static T CloneAsset<T>(T o) where T : Object
	{
		var n = (T)Activator.CreateInstance(o.GetType(), true);
		foreach (var f in Fields(o.GetType(), typeof(Object))) f.SetValue(n, Copy(f.GetValue(o), new Dictionary<Object, Object>(), 0));
		n.name = o.name + "(Clone)";
		return n;
	}

	// Fields Unity would serialize: public or [SerializeField], not static/readonly/[NonSerialized]; declared below `stop`.
	internal static IEnumerable<FieldInfo> Fields(Type t, Type stop)
	{
		for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized) yield return f;
	}

	static object Copy(object v, Dictionary<Object, Object> map, int depth)
	{
		switch (v)
		{
			case null: return null;
			case Object o: return map.TryGetValue(o, out var m) ? m : o;
			case string _: return v;
			case Array a:
				var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return na;
			case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
				var nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in l) nl.Add(Copy(e, map, depth + 1));
				return nl;
		}
		var t = v.GetType();
		if (t.IsValueType || depth > 8 || !t.IsSerializable || typeof(Delegate).IsAssignableFrom(t)) return v;
		object n;
		try { n = Activator.CreateInstance(t, true); } catch { return v; }
		foreach (var f in Fields(t, null)) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
		return n;
	}
}
