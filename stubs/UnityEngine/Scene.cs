// Stand-in for the Unity engine: SceneManager (scenes are host-registered builder functions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

public struct Scene
{
	public int buildIndex { get; internal set; }
	public string name { get; internal set; }
}

public static class SceneManager
{
	static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
	static Scene active = new Scene { buildIndex = -1, name = "" };
	static readonly List<AsyncOperation> queued = new List<AsyncOperation>();

	/// <summary>Host: registers the builder of a scene (it creates the scene's objects; Awake/OnEnable run after it returns).</summary>
	public static void RegisterScene(int buildIndex, Action build) => RegisterScene(buildIndex, "Scene" + buildIndex, build);
	public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

	public static Scene GetActiveScene() => active;

	/// <summary>Outside a frame (and outside another load) the scene loads at once; otherwise at the end of the frame.</summary>
	public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
	public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
	{
		if (Engine.inFrame || loading) Queue(sceneBuildIndex, mode); else Load(sceneBuildIndex, mode);
	}
	public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName));
	public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Queue(sceneBuildIndex, LoadSceneMode.Single);
	public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(sceneBuildIndex, mode);

	static int IndexOf(string n) => scenes.Where(kv => kv.Value.name == n).Select(kv => kv.Key).DefaultIfEmpty(-1).First();

	static AsyncOperation Queue(int index, LoadSceneMode mode)
	{
		// Progress is 0.9 from the start in this stub, while Unity raises it from 0 up to 0.9 as
		// the scene loads.
		var op = new AsyncOperation { prog = 0.9f };
		queued.Add(op);
		void Try()
		{
			if (!queued.Contains(op)) return;
			if (!op.allowSceneActivation) { Engine.endOfFrame.Add(Try); return; }
			queued.Remove(op);
			Load(index, mode);
			op.Finish();
		}
		Engine.endOfFrame.Add(Try);
		return op;
	}

	static bool loading;
	static void Load(int index, LoadSceneMode mode)
	{
		if (!scenes.TryGetValue(index, out var s)) { Debug.LogError("Scene with build index " + index + " is not registered."); return; }
		if (mode == LoadSceneMode.Single)
		{
			foreach (var g in Engine.objects.ToArray())
				if (g && g.transform.parent == null && !g.dontDestroy) Engine.DestroyNow(g);
			Engine.destroyQueue.RemoveAll(d => !d.obj);
			active = new Scene { buildIndex = index, name = s.name };
		}
		loading = true;
		try { Engine.Build(s.build); } finally { loading = false; }
	}

	internal static void ResetScenes() { active = new Scene { buildIndex = -1, name = "" }; queued.Clear(); }
}
