using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game through the host as a player would: a new process is a fresh engine and fresh statics.</summary>
public static class Play
{
	public static GameServer.Server Server;
	static readonly string prefs = Path.Combine(Path.GetTempPath(), "game-tests-prefs-" + Environment.ProcessId + ".json");
	static Dictionary<FieldInfo, object> statics;
	static HashSet<FieldInfo> startEmpty;

	public static GameManager GM => GameManager._interface;

	/// <summary>Starts the game; with keepSave false it is the first launch on a new device.</summary>
	public static void Start(bool keepSave = false, Action<Dictionary<string, object>> save = null)
	{
		if (Server == null) {
			Server = new GameServer.Server();
			Server.Start(0);
		}
		Environment.SetEnvironmentVariable("UNITY_WEB_HOST", "127.0.0.1:" + Server.Port);
		Environment.SetEnvironmentVariable("UNITY_PREFS_PATH", prefs);
		Environment.SetEnvironmentVariable("UNITY_QUIET", "1");
		Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Path.Combine(Here(), "..", "..", "src", "Resources"));
		Engine.Reset();
		ResetStatics();
		if (!keepSave) File.Delete(prefs);
		PlayerPrefs.Reload();
		if (save != null) {
			Dictionary<string, object> values = new Dictionary<string, object>();
			save(values);
			foreach (var kv in values)
				if (kv.Value is int i) PlayerPrefs.SetInt(kv.Key, i); else PlayerPrefs.SetString(kv.Key, kv.Value.ToString());
		}
		Host.Start();
	}

	static string Here([System.Runtime.CompilerServices.CallerFilePath] string file = "") { return Path.GetDirectoryName(file); }

	/// <summary>A save past the first levels: the next launch opens the menu.</summary>
	public static void SaveAt(Dictionary<string, object> s, int chapter, int level, int allLevel, int coins = 0)
	{
		s["tut"] = 1;
		s["gjs"] = JsonUtility.ToJson(new store { curCh = chapter, curLv = level, lastCh = chapter, lastLv = level, allLv = allLevel, lalv = allLevel });
		s["w_coins"] = coins;
	}

	/// <summary>Quits and starts again with the same save.</summary>
	public static void Restart() { Start(true); }

	static void ResetStatics()
	{
		IEnumerable<FieldInfo> all = typeof(GameManager).Assembly.GetTypes().Concat(typeof(Tapsell.TapsellPlus).Assembly.GetTypes())
			.Where(t => t.Namespace == null || !t.Namespace.StartsWith("UnityEngine"))
			.Where(t => !t.IsGenericTypeDefinition)
			.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Where(f => !f.IsLiteral && !f.Name.Contains("<"));
		if (statics == null) {
			statics = all.ToDictionary(f => f, f => f.GetValue(null));
			startEmpty = new HashSet<FieldInfo>(statics.Keys.Where(f => f.IsInitOnly && statics[f] is ICollection c && c.Count == 0));
		}
		foreach (var kv in statics) {
			FieldInfo f = kv.Key;
			object v = kv.Value;
			if (f.IsInitOnly) {
				// Lists that start empty (logs, pending work) start empty again; filled tables stay.
				if (startEmpty.Contains(f)) { (v as IList)?.Clear(); (v as IDictionary)?.Clear(); }
				continue;
			}
			if (v != null && v.GetType().Assembly == typeof(GameManager).Assembly && v.GetType().IsDefined(typeof(SerializableAttribute)))
				v = Activator.CreateInstance(v.GetType());
			f.SetValue(null, v);
		}
	}

	public static void Wait(float seconds) { Host.Wait(seconds); }

	/// <summary>Reads a field of the game's object, private ones too (what a debugger's inspector shows).</summary>
	public static T Get<T>(object obj, string name)
	{
		Type t = obj as Type ?? obj.GetType();
		FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		if (f != null) return (T)f.GetValue(obj is Type ? null : obj);
		return (T)t.GetProperty(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj is Type ? null : obj);
	}

	/// <summary>Calls a method of the game, private ones too; a returned coroutine is run by the engine.</summary>
	public static object Call(object obj, string name, params object[] args)
	{
		Type t = obj as Type ?? obj.GetType();
		MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.First(x => x.Name == name && x.GetParameters().Length == args.Length);
		return m.Invoke(obj is Type ? null : obj, args);
	}

	public static string[] Words => GM.chapterWords.levels[GM.levelNumber - 1].words;
	public static string Message => MessageScript._message.window.activeSelf ? MessageScript._message.titleText.text + ": " + MessageScript._message.descriptionText.text : null;
	public static void NoErrors() { Assert.Empty(Engine.Errors.Select(e => e.ToString())); }
}
