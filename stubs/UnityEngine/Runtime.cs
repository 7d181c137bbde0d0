// Stand-in for the Unity engine: Time, Input, Debug, Random, Application, Screen, SystemInfo, AudioListener, Resources, TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine;

public static class Time
{
	public static float time { get; private set; }
	public static float unscaledTime { get; private set; }
	public static int frameCount { get; private set; }
	public static float timeScale = 1f;
	public static float deltaTime => Engine.FrameTime * timeScale;
	public static float smoothDeltaTime => deltaTime;
	public static float unscaledDeltaTime => Engine.FrameTime;
	internal static void Advance() { time += deltaTime; unscaledTime += Engine.FrameTime; frameCount++; }
	internal static void ResetTime() { time = unscaledTime = 0; frameCount = 0; timeScale = 1; }
}

public static class Input
{
	static Vector3 pendingPos, pos;
	static bool pendingDown, down, wasDown;
	static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();
	public static Vector3 mousePosition => pos;
	/// <summary>
	/// Only button 0 is modelled, so the right and middle buttons always read false here, while
	/// Unity reports each mouse button.
	/// </summary>
	public static bool GetMouseButton(int button) => button == 0 && down;
	public static bool GetMouseButtonDown(int button) => button == 0 && down && !wasDown;
	public static bool GetMouseButtonUp(int button) => button == 0 && !down && wasDown;
	public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
	/// <summary>
	/// GetKey is the same as GetKeyDown in this stub, true only during the frame after PressKey,
	/// while Unity's GetKey stays true for as long as the key is held.
	/// </summary>
	public static bool GetKey(KeyCode key) => keys.Contains(key);

	/// <summary>Host: mouse / finger state seen from the next frame on.</summary>
	public static void SetMouse(Vector3 position, bool buttonDown) { pendingPos = position; pendingDown = buttonDown; }
	/// <summary>Host: GetKeyDown(key) is true during the next frame only.</summary>
	public static void PressKey(KeyCode key) => pendingKeys.Add(key);

	internal static void BeginFrame()
	{
		wasDown = down; down = pendingDown; pos = pendingPos;
		keys.Clear(); keys.UnionWith(pendingKeys); pendingKeys.Clear();
	}
	internal static void ResetInput() { pendingPos = pos = default; pendingDown = down = wasDown = false; keys.Clear(); pendingKeys.Clear(); }
}

public static class Debug
{
	static readonly bool quiet = Environment.GetEnvironmentVariable("UNITY_QUIET") == "1";
	public static void Log(object message) { if (!quiet) Console.WriteLine(message ?? "Null"); }
	public static void Log(object message, Object context) => Log(message);
	public static void LogWarning(object message) { if (!quiet) Console.WriteLine("Warning: " + message); }
	public static void LogWarning(object message, Object context) => LogWarning(message);
	public static void LogError(object message) => Console.WriteLine("Error: " + message);
	public static void LogError(object message, Object context) => LogError(message);
	public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
}

public static class Random
{
	static System.Random rng = new System.Random();
	public static void InitState(int seed) => rng = new System.Random(seed);
	public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
	public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
	public static float value => (float)rng.NextDouble();
}

public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

public static class Application
{
	/// <summary>Every URL passed to OpenURL, in order (host/test inspection).</summary>
	public static readonly List<string> openedURLs = new List<string>();
	/// <summary>Set by Application.Quit(); the host loop reads it.</summary>
	public static bool quitRequested;
	public static void OpenURL(string url) { openedURLs.Add(url); Console.WriteLine("OpenURL: " + url); }
	public static void Quit() { quitRequested = true; Console.WriteLine("Application.Quit"); }
	public static string version => Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0";
	public static bool isEditor => Environment.GetEnvironmentVariable("UNITY_IS_EDITOR") == "1";
	public static bool isPlaying => true;
	/// <summary>
	/// The platform defaults to Android and can be assigned here, while in Unity it is read-only
	/// and reports the platform actually running.
	/// </summary>
	public static RuntimePlatform platform = RuntimePlatform.Android;
	public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
	public static string dataPath => Path.GetDirectoryName(Resources.Folder.TrimEnd('/', '\\'));
	public static string persistentDataPath => Path.GetDirectoryName(Path.GetFullPath(PlayerPrefs.FilePath));
}

public static class Screen
{
	public static int width { get; private set; }
	public static int height { get; private set; }
	static Screen() => ResetSize();
	/// <summary>The start size: UNITY_SCREEN ("1080x2400"), default 720x1280.</summary>
	internal static void ResetSize()
	{
		string[] size = (Environment.GetEnvironmentVariable("UNITY_SCREEN") ?? "720x1280").Split('x');
		SetResolution(int.Parse(size[0]), int.Parse(size[1]), true);
	}
	public static int sleepTimeout = SleepTimeout.SystemSetting;
	/// <summary>
	/// Only width and height are stored; the fullscreen argument has no effect in this stub, while
	/// Unity also applies the fullscreen setting.
	/// </summary>
	public static void SetResolution(int w, int h, bool full) { width = w; height = h; }
	public static void SetResolution(int w, int h, bool full, int refreshRate) => SetResolution(w, h, full);
}

public static class SystemInfo
{
	public static string deviceUniqueIdentifier => Environment.GetEnvironmentVariable("UNITY_DEVICE_ID") ??
		Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes("device:" + Environment.MachineName))).ToLowerInvariant();
}

public static class AudioListener { public static float volume = 1f; public static bool pause; }

public class TextAsset : Object
{
	readonly byte[] data;
	public TextAsset() : this("") { }
	public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
	internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }
	public string text => System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
	public byte[] bytes => data;
	public override string ToString() => text;
}

public static class Resources
{
	static string folder;
	/// <summary>The Resources folder: env UNITY_RESOURCES_PATH, else src/Resources found from the current directory upward.</summary>
	public static string Folder
	{
		get
		{
			var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
			if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
			if (folder != null) return folder;
			for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
			{
				var p = Path.Combine(d.FullName, "src", "Resources");
				if (Directory.Exists(p)) return folder = p;
			}
			return folder = Path.GetFullPath(Path.Combine("src", "Resources"));
		}
	}
	public static Object Load(string path) => Load<TextAsset>(path);
	public static T Load<T>(string path) where T : Object
	{
		// Only TextAsset files are loaded here, and any other asset type gives null, while Unity's
		// Resources.Load loads any asset type.
		if (!typeof(T).IsAssignableFrom(typeof(TextAsset)) || string.IsNullOrEmpty(path)) return null;
		foreach (var ext in new[] { "", ".json", ".txt", ".bytes", ".csv", ".xml" })
		{
			var f = Path.Combine(Folder, path + ext);
			if (File.Exists(f)) return new TextAsset(File.ReadAllBytes(f), Path.GetFileName(path)) as T;
		}
		return null;
	}
}
