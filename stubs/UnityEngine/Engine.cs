// Stand-in for the Unity engine: the frame loop (host API), life-cycle messages, coroutines, Invoke, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class Engine
{
	/// <summary>Length of one frame in unscaled seconds (game time advances by FrameTime * Time.timeScale).</summary>
	public static float FrameTime = 1f / 30f;
	/// <summary>Exceptions thrown by game scripts during frames (also printed as "Exception: ...").</summary>
	public static readonly List<Exception> Errors = new List<Exception>();

	internal static readonly List<GameObject> objects = new List<GameObject>();
	internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
	internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
	internal static readonly List<Invocation> invokes = new List<Invocation>();
	internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
	internal static readonly List<Action> endOfFrame = new List<Action>();
	internal static readonly List<Func<bool>> webWaits = new List<Func<bool>>();
	internal static bool inFrame;
	static int suspended;
	static readonly List<Component> pending = new List<Component>();
	static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

	internal class Invocation { public MonoBehaviour owner; public string method; public float due, rate; }

	/// <summary>Runs one frame: Start, Update, coroutines, Invokes, LateUpdate, end of frame; then advances Time.</summary>
	public static void Frame()
	{
		// The loop never sends FixedUpdate or OnGUI, which Unity calls every frame.
		WaitForWeb();
		inFrame = true;
		try
		{
			Input.BeginFrame();
			foreach (var mb in behaviours.ToArray())
				if (mb.live && !mb.started && !mb.destroyed)
				{
					mb.started = true;
					if (Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e, null);
				}
			foreach (var mb in behaviours.ToArray()) if (mb.live && mb.started && !mb.destroyed) Call(mb, "Update");
			RunCoroutines(false);
			foreach (var inv in invokes.ToArray())
			{
				if (!invokes.Contains(inv) || Time.time + 1e-4f < inv.due) continue;
				if (inv.rate < 0) invokes.Remove(inv); else inv.due += Math.Max(inv.rate, 1e-4f);
				if (!inv.owner) invokes.Remove(inv);
				else if (FindMethod(inv.owner.GetType(), inv.method) == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
				else Call(inv.owner, inv.method);
			}
			foreach (var mb in behaviours.ToArray()) if (mb.live && mb.started && !mb.destroyed) Call(mb, "LateUpdate");
			RunCoroutines(true);
			foreach (var d in destroyQueue.ToArray())
				if (Time.time + 1e-4f >= d.at) { destroyQueue.Remove(d); DestroyNow(d.obj); }
			var eof = endOfFrame.ToArray(); endOfFrame.Clear();
			foreach (var a in eof) Guard(a);
		}
		finally
		{
			inFrame = false;
			Time.Advance();
		}
	}

	/// <summary>Runs frames until `seconds` of unscaled time have passed.</summary>
	public static void Run(float seconds)
	{
		float end = Time.unscaledTime + seconds - 1e-4f;
		while (Time.unscaledTime < end) Frame();
	}

	/// <summary>Destroys every object, clears coroutines/Invokes/Errors/Input/opened URLs/quit flag, sets Time back to 0. Scene registrations stay.</summary>
	public static void Reset()
	{
		foreach (var g in objects.ToArray()) if (g && g.transform.parent == null) DestroyNow(g);
		objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); endOfFrame.Clear();
		pending.Clear(); suspended = 0; Errors.Clear(); webWaits.Clear();
		AudioListener.volume = 1; AudioListener.pause = false; Screen.ResetSize(); Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Time.ResetTime(); Input.ResetInput();
		Application.openedURLs.Clear(); Application.quitRequested = false;
		SceneManager.ResetScenes();
	}

	/// <summary>Sends OnApplicationPause(paused) to every MonoBehaviour.</summary>
	public static void SendApplicationPause(bool paused) { foreach (var mb in behaviours.ToArray()) if (!mb.destroyed && mb.go.activeInHierarchy) Call(mb, "OnApplicationPause", paused); }
	/// <summary>Sends OnApplicationQuit() to every MonoBehaviour.</summary>
	public static void SendApplicationQuit() { foreach (var mb in behaviours.ToArray()) if (!mb.destroyed && mb.go.activeInHierarchy) Call(mb, "OnApplicationQuit"); }

	/// <summary>Builds objects like a scene load: Awake/OnEnable are held back until `build` returns, so fields can be wired first.</summary>
	public static void Build(Action build) { Suspend(); try { build(); } finally { Resume(); } }

	internal static void Suspend() => suspended++;
	internal static void Resume()
	{
		if (--suspended > 0) return;
		var list = pending.ToArray(); pending.Clear();
		foreach (var c in list) Refresh(c);
	}

	internal static void Register(Component c)
	{
		if (c is MonoBehaviour mb) behaviours.Add(mb);
		Refresh(c);
	}

	// Brings a MonoBehaviour's Awake/OnEnable/OnDisable state in line with its object's activity and `enabled`.
	internal static void Refresh(Component c)
	{
		if (!(c is MonoBehaviour mb) || mb.destroyed || mb.go == null) return;
		if (suspended > 0) { if (!pending.Contains(c)) pending.Add(c); return; }
		bool active = mb.go.activeInHierarchy;
		if (active && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); active = mb.go.activeInHierarchy; }
		if (mb.destroyed) return;
		bool should = active && mb.on;
		if (should && !mb.live) { mb.live = true; Call(mb, "OnEnable"); }
		else if (!should && mb.live)
		{
			mb.live = false;
			if (!active) foreach (var co in coroutines) if (co.owner == mb) co.done = true;
			Call(mb, "OnDisable");
		}
	}

	internal static void ChangeActive(GameObject g, Action change)
	{
		change();
		foreach (var c in g.GetComponentsInChildren<MonoBehaviour>(true).ToArray()) Refresh(c);
	}

	internal static void DestroyNow(Object obj)
	{
		if (!obj) return;
		if (obj is GameObject g)
		{
			var all = g.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
			var mbs = all.SelectMany(x => x.comps.OfType<MonoBehaviour>()).ToArray();
			foreach (var mb in mbs) if (mb.live && !mb.destroyed) { mb.live = false; Call(mb, "OnDisable"); }
			foreach (var mb in mbs) if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
			g.transform.par?.children.Remove(g.transform);
			g.transform.par = null;
			foreach (var x in all) { foreach (var c in x.comps) Kill(c); x.destroyed = true; objects.Remove(x); }
		}
		else if (obj is Component c && !(c is Transform))
		{
			if (c is MonoBehaviour mb)
			{
				if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
				if (mb.awoken) Call(mb, "OnDestroy");
			}
			c.go?.comps.Remove(c);
			Kill(c);
		}
		else obj.destroyed = true;
	}

	static void Kill(Component c)
	{
		c.destroyed = true;
		if (c is MonoBehaviour mb)
		{
			behaviours.Remove(mb);
			invokes.RemoveAll(i => i.owner == mb);
			foreach (var co in coroutines) if (co.owner == mb) co.done = true;
		}
	}

	// ---- messages ----
	internal static MethodInfo FindMethod(Type t, string name)
	{
		if (methods.TryGetValue((t, name), out var m)) return m;
		for (var b = t; b != null && m == null && b != typeof(MonoBehaviour); b = b.BaseType)
			m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
		return methods[(t, name)] = m;
	}

	internal static object Call(MonoBehaviour mb, string name, params object[] args)
	{
		var m = FindMethod(mb.GetType(), name);
		if (m == null) return null;
		var ps = m.GetParameters();
		var a = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++) a[i] = args != null && i < args.Length ? args[i] : ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
		try { return m.Invoke(mb, a); }
		catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
		catch (Exception e) { Report(e); }
		return null;
	}

	public static void Report(Exception e)
	{
		Errors.Add(e);
		Console.WriteLine("Exception: " + e);
	}

	static void Guard(Action a) { try { a(); } catch (Exception e) { Report(e); } }

	// ---- coroutines ----
	internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
	{
		if (routine == null) return null;
		if (!owner || !owner.go.activeInHierarchy)
		{
			Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is inactive!");
			return null;
		}
		var co = new Coroutine { owner = owner, routine = routine, method = method };
		coroutines.Add(co);
		Step(co);
		return co;
	}

	static void Step(Coroutine co)
	{
		while (true)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Report(e); more = false; }
			if (!more || co.done)
			{
				co.done = true;
				foreach (var p in coroutines.ToArray()) if (p.wait == co && !p.done && p.owner && p.owner.go.activeInHierarchy) Step(p);
				return;
			}
			object w = co.routine.Current;
			co.frame = inFrame ? Time.frameCount : Time.frameCount - 1;
			if (w is IEnumerator nested && !(w is CustomYieldInstruction)) w = StartCoroutine(co.owner, nested, null);
			if (w is WaitForSeconds s) co.until = Time.time + s.seconds;
			if (w is WaitForSecondsRealtime r) co.until = Time.unscaledTime + r.waitTime;
			co.wait = w;
			if (!(w is Coroutine c && c.done)) return;
		}
	}

	static void RunCoroutines(bool endPhase)
	{
		foreach (var co in coroutines.ToArray())
		{
			if (co.done) continue;
			if (!co.owner || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
			object w = co.wait;
			bool ready;
			if (w is WaitForEndOfFrame) ready = endPhase;
			else if (endPhase) ready = false;
			else if (w is WaitForSeconds) ready = Time.time + 1e-4f >= co.until;
			else if (w is WaitForSecondsRealtime) ready = Time.unscaledTime + 1e-4f >= co.until;
			else if (w is Coroutine c) ready = c.done;
			else if (w is AsyncOperation op) ready = op.isDone;
			else if (w is CustomYieldInstruction cy) ready = !cy.keepWaiting;
			else ready = Time.frameCount > co.frame;
			if (ready) Step(co);
		}
		coroutines.RemoveAll(c => c.done);
	}

	static void WaitForWeb()
	{
		var deadline = DateTime.UtcNow.AddSeconds(30);
		while (webWaits.Count > 0 && DateTime.UtcNow < deadline)
		{
			webWaits.RemoveAll(f => f());
			if (webWaits.Count > 0) System.Threading.Thread.Sleep(2);
		}
	}
}

public class YieldInstruction { }
public sealed class Coroutine : YieldInstruction
{
	internal MonoBehaviour owner; internal IEnumerator routine; internal string method; internal object wait;
	internal bool done; internal int frame; internal float until;
}
public sealed class WaitForEndOfFrame : YieldInstruction { }
public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
public class CustomYieldInstruction : IEnumerator
{
	public virtual bool keepWaiting => false;
	public object Current => null;
	public bool MoveNext() => keepWaiting;
	public void Reset() { }
}
public class WaitForSecondsRealtime : CustomYieldInstruction
{
	public float waitTime; readonly float end;
	public WaitForSecondsRealtime(float time) { waitTime = time; end = Time.unscaledTime + time; }
	public override bool keepWaiting => Time.unscaledTime + 1e-4f < end;
}

public class AsyncOperation : YieldInstruction
{
	internal bool done; internal float prog;
	public bool isDone => done;
	public float progress => done ? 1f : prog;
	public bool allowSceneActivation = true;
	internal void Finish() { done = true; prog = 1; }
}
