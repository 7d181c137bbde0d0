// Stand-in for the Unity engine: PlayerPrefs (a JSON file) and JsonUtility (Unity's field rules, parsing by System.Text.Json).
#pragma warning disable SYSLIB0050 // IsSerializable / IsNotSerialized mirror Unity's [Serializable] / [NonSerialized] rules
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine;

public static class PlayerPrefs
{
	static Dictionary<string, object> data;
	/// <summary>The prefs file: env UNITY_PREFS_PATH, default "playerprefs.json" in the current directory.</summary>
	public static string FilePath => Environment.GetEnvironmentVariable("UNITY_PREFS_PATH") is string p && p != "" ? p : "playerprefs.json";

	static Dictionary<string, object> D
	{
		get
		{
			if (data != null) return data;
			data = new Dictionary<string, object>();
			if (!File.Exists(FilePath)) return data;
			try
			{
				using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
				foreach (var kind in doc.RootElement.EnumerateObject())
					foreach (var e in kind.Value.EnumerateObject())
						data[e.Name] = kind.Name == "int" ? e.Value.GetInt32() : kind.Name == "float" ? (object)e.Value.GetSingle() : e.Value.GetString();
			}
			catch (Exception e) { Debug.LogError("PlayerPrefs: cannot read " + FilePath + ": " + e.Message); }
			return data;
		}
	}

	/// <summary>Host: forget the in-memory values and read the file again (a simulated restart).</summary>
	public static void Reload() => data = null;

	public static void Save()
	{
		var groups = new Dictionary<string, Dictionary<string, object>> { ["int"] = new(), ["float"] = new(), ["string"] = new() };
		foreach (var kv in D) groups[kv.Value is int ? "int" : kv.Value is float ? "float" : "string"][kv.Key] = kv.Value;
		var tmp = FilePath + ".tmp";
		var dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
		Directory.CreateDirectory(dir);
		File.WriteAllText(tmp, JsonSerializer.Serialize(groups, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
		File.Move(tmp, FilePath, true);
	}

	/// <summary>
	/// Every Set, DeleteKey and DeleteAll writes the file at once. Unity instead keeps changes in
	/// memory until Save is called or the application quits.
	/// </summary>
	static void Set(string key, object v) { D[key] = v; Save(); }
	public static void SetInt(string key, int value) => Set(key, value);
	public static void SetFloat(string key, float value) => Set(key, value);
	public static void SetString(string key, string value) => Set(key, value ?? "");
	public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
	public static float GetFloat(string key, float defaultValue = 0f) => D.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
	public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
	public static bool HasKey(string key) => D.ContainsKey(key);
	public static void DeleteKey(string key) { if (D.Remove(key)) Save(); }
	public static void DeleteAll() { D.Clear(); Save(); }
}

public static class JsonUtility
{
	static readonly object Skip = new object();

	public static string ToJson(object obj) => ToJson(obj, false);
	public static string ToJson(object obj, bool prettyPrint)
	{
		if (obj == null) return "";
		var ms = new MemoryStream();
		using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			WriteObject(w, obj, obj.GetType(), 0);
		return System.Text.Encoding.UTF8.GetString(ms.ToArray());
	}

	public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
	/// <summary>
	/// For a MonoBehaviour or ScriptableObject type this stub builds the instance directly through
	/// New. Unity throws an ArgumentException for such types and requires FromJsonOverwrite on an
	/// existing object.
	/// </summary>
	public static object FromJson(string json, Type type)
	{
		if (string.IsNullOrEmpty(json)) return null;
		var obj = New(type);
		FromJsonOverwrite(json, obj);
		return obj;
	}
	public static void FromJsonOverwrite(string json, object objectToOverwrite)
	{
		JsonDocument doc;
		try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
		catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
		using (doc)
		{
			if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
			Fill(objectToOverwrite, doc.RootElement);
		}
	}

	static object New(Type t)
	{
		try { return Activator.CreateInstance(t, true); }
		catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
	}

	static IEnumerable<FieldInfo> Fields(Type t) => Cloner.Fields(t, typeof(Object).IsAssignableFrom(t) ? typeof(Object) : null).Where(f => Supported(f.FieldType, 0));

	static bool Custom(Type t) => t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !(t.Namespace ?? "").StartsWith("System");

	static bool Supported(Type t, int nest)
	{
		if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
		var el = Element(t);
		if (el != null) return nest == 0 && Supported(el, 1);
		return Custom(t) && !t.IsAbstract && !t.IsInterface;
	}

	static Type Element(Type t) => t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
		: t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

	static void WriteObject(Utf8JsonWriter w, object obj, Type t, int depth)
	{
		w.WriteStartObject();
		if (depth <= 10)
			foreach (var f in Fields(t)) { w.WritePropertyName(f.Name); WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1); }
		w.WriteEndObject();
	}

	static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
	{
		if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
		else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
		else if (t == typeof(float)) w.WriteNumberValue((float)v);
		else if (t == typeof(double)) w.WriteNumberValue((double)v);
		else if (t == typeof(char)) w.WriteNumberValue((char)v);
		else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
		else if (typeof(Object).IsAssignableFrom(t))
		{
			w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0); w.WriteEndObject();
		}
		else if (Element(t) is Type el)
		{
			w.WriteStartArray();
			if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, e, el, depth);
			w.WriteEndArray();
		}
		else WriteObject(w, v ?? New(t), t, depth);
	}

	static void Fill(object target, JsonElement obj)
	{
		foreach (var f in Fields(target.GetType()))
			if (obj.TryGetProperty(f.Name, out var el))
			{
				var v = Read(el, f.FieldType, f.GetValue(target));
				if (v != Skip) f.SetValue(target, v);
			}
	}

	static object Read(JsonElement e, Type t, object existing)
	{
		try
		{
			var k = e.ValueKind;
			if (t == typeof(string)) return k == JsonValueKind.String ? e.GetString() : k == JsonValueKind.Null ? Skip : e.GetRawText();
			if (t == typeof(bool)) return k == JsonValueKind.True || (k == JsonValueKind.Number && e.GetDouble() != 0) ? true : k == JsonValueKind.False || k == JsonValueKind.Number ? false : Skip;
			if (t.IsEnum) return k == JsonValueKind.Number ? Enum.ToObject(t, e.GetInt64()) : k == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Skip;
			if (t.IsPrimitive)
			{
				if (k == JsonValueKind.Number) return t == typeof(float) || t == typeof(double) ? Convert.ChangeType(e.GetDouble(), t)
					: Convert.ChangeType(e.TryGetInt64(out var l) ? l : (long)e.GetDouble(), t);
				if (k == JsonValueKind.String) return Convert.ChangeType(e.GetString(), t, System.Globalization.CultureInfo.InvariantCulture);
				return Skip;
			}
			if (typeof(Object).IsAssignableFrom(t)) return Skip;
			if (Element(t) is Type el)
			{
				if (k != JsonValueKind.Array) return Skip;
				var items = e.EnumerateArray().Select(x => Read(x, el, null)).Select(x => x == Skip ? (el.IsValueType ? Activator.CreateInstance(el) : null) : x).ToList();
				if (t.IsArray) { var a = Array.CreateInstance(el, items.Count); for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i); return a; }
				var list = (IList)Activator.CreateInstance(t);
				foreach (var x in items) list.Add(x);
				return list;
			}
			if (k != JsonValueKind.Object) return Skip;
			var o = existing ?? New(t);
			Fill(o, e);
			return o;
		}
		catch (Exception) { return Skip; }
	}
}
