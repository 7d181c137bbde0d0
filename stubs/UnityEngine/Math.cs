// Stand-in for the Unity engine: vectors, Quaternion, Color, Rect, Mathf, LayerMask, KeyCode, Camera, Ray, Physics (2D point-in-radius hits).
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine;

[Serializable]
public struct Vector2
{
	public float x, y;
	public Vector2(float x, float y) { this.x = x; this.y = y; }
	public static Vector2 zero => new Vector2(0, 0);
	public static Vector2 one => new Vector2(1, 1);
	public float magnitude => MathF.Sqrt(x * x + y * y);
	public float sqrMagnitude => x * x + y * y;
	public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;
	public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
	public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
	public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
	public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
	public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
	public static Vector2 operator *(float d, Vector2 a) => a * d;
	public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
	public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
	public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
	public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
	public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	public override bool Equals(object o) => o is Vector2 v && x == v.x && y == v.y;
	public override int GetHashCode() => HashCode.Combine(x, y);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
}

[Serializable]
public struct Vector3
{
	public float x, y, z;
	public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	public Vector3(float x, float y) : this(x, y, 0) { }
	public static Vector3 zero => new Vector3(0, 0, 0);
	public static Vector3 one => new Vector3(1, 1, 1);
	public static Vector3 forward => new Vector3(0, 0, 1);
	public float magnitude => MathF.Sqrt(sqrMagnitude);
	public float sqrMagnitude => x * x + y * y + z * z;
	public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
	public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
	public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
	public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
	{
		var d = target - current; float m = d.magnitude;
		return m <= maxDistanceDelta || m == 0f ? target : current + d / m * maxDistanceDelta;
	}
	public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
	public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator *(float d, Vector3 a) => a * d;
	public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
	public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
	public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
	public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
	public override int GetHashCode() => HashCode.Combine(x, y, z);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
}

[Serializable]
public struct Vector4
{
	public float x, y, z, w;
	public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
}

/// <summary>Plain rotation: keeps the Euler angles it was made from (x, y, z, w are filled for show).</summary>
[Serializable]
public struct Quaternion
{
	public float x, y, z, w;
	Vector3 e;
	public static Quaternion identity => new Quaternion { w = 1 };
	public static Quaternion Euler(float x, float y, float z) => Euler(new Vector3(x, y, z));
	public static Quaternion Euler(Vector3 e)
	{
		float r = MathF.PI / 360f, cx = MathF.Cos(e.x * r), sx = MathF.Sin(e.x * r), cy = MathF.Cos(e.y * r), sy = MathF.Sin(e.y * r), cz = MathF.Cos(e.z * r), sz = MathF.Sin(e.z * r);
		return new Quaternion { x = sx * cy * cz + cx * sy * sz, y = cx * sy * cz - sx * cy * sz, z = cx * cy * sz - sx * sy * cz, w = cx * cy * cz + sx * sy * sz, e = e };
	}
	public Vector3 eulerAngles => e;
}

[Serializable]
public struct Color
{
	public float r, g, b, a;
	public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
	public static Color white => new Color(1, 1, 1);
	public static Color black => new Color(0, 0, 0);
	public static Color clear => new Color(0, 0, 0, 0);
	/// <summary>
	/// Colors are equal here only when every component matches exactly, whereas Unity's Color ==
	/// allows a small tolerance.
	/// </summary>
	public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
	public static bool operator !=(Color x, Color y) => !(x == y);
	public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	public override bool Equals(object o) => o is Color c && this == c;
	public override int GetHashCode() => HashCode.Combine(r, g, b, a);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
}

[Serializable]
public struct Color32
{
	public byte r, g, b, a;
	public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	static byte B(float f) => (byte)Math.Round(Math.Clamp(f, 0, 1) * 255);
	public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
	public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

[Serializable]
public struct Rect
{
	public float x, y, width, height;
	public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public static class Mathf
{
	public const float PI = MathF.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI, Infinity = float.PositiveInfinity, Epsilon = float.Epsilon;
	public static int Max(int a, int b) => Math.Max(a, b);
	public static float Max(float a, float b) => Math.Max(a, b);
	public static int Min(int a, int b) => Math.Min(a, b);
	public static float Min(float a, float b) => Math.Min(a, b);
	public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
	public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
	public static float Clamp01(float v) => Clamp(v, 0, 1);
	public static int Abs(int v) => Math.Abs(v);
	public static float Abs(float v) => Math.Abs(v);
	public static int FloorToInt(float f) => (int)MathF.Floor(f);
	public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
	public static int RoundToInt(float f) => (int)MathF.Round(f, MidpointRounding.ToEven);
	public static float Sqrt(float f) => MathF.Sqrt(f);
	public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

[Serializable]
public struct LayerMask
{
	public int value;
	public static implicit operator int(LayerMask m) => m.value;
	public static implicit operator LayerMask(int v) => new LayerMask { value = v };
}

public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, Q = 113, Mouse0 = 323 }

public struct Ray
{
	public Vector3 origin, direction;
	public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
}

public struct RaycastHit
{
	public Collider collider { get; internal set; }
	public Vector3 point { get; internal set; }
	public float distance { get; internal set; }
	public Transform transform => collider?.transform;
}


/// <summary>A hit target: a point within `radius` (x,y distance) of the collider's transform.position hits it.</summary>
public class Collider : Behaviour { public float radius = 40f; public bool isTrigger; }
public class SphereCollider : Collider { }

public static class Physics
{
	public const int DefaultRaycastLayers = -5, AllLayers = -1;
	public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers);
	public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);
	/// <summary>
	/// maxDistance and ray.direction are never read. The hit is the enabled collider, in the mask's
	/// layers, whose position is nearest the ray origin in x and y and within its radius. For
	/// example, an origin at (100, 50) and a collider at (120, 50) with radius 40 gives a hit with
	/// distance 20. Unity instead traces along the ray against collider shapes.
	/// </summary>
	public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
	{
		hit = default;
		Collider best = null; float bestD = float.MaxValue;
		foreach (var c in Object.FindObjectsOfType<Collider>())
		{
			if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
			var p = c.transform.position;
			float d = Vector2.Distance(new Vector2(p.x, p.y), new Vector2(ray.origin.x, ray.origin.y));
			if (d <= c.radius && d < bestD) { best = c; bestD = d; }
		}
		if (best == null) return false;
		var bp = best.transform.position;
		hit = new RaycastHit { collider = best, point = new Vector3(ray.origin.x, ray.origin.y, bp.z), distance = bestD };
		return true;
	}
}

/// <summary>Identity camera: screen coordinates are world coordinates.</summary>
public class Camera : Behaviour
{
	static Camera fallback;
	/// <summary>
	/// When no enabled camera is tagged MainCamera, this returns any enabled camera, or a shared
	/// Camera made on first use. Unity returns null in that case.
	/// </summary>
	public static Camera main =>
		Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.tag == "MainCamera" ? 0 : 1).FirstOrDefault() ?? (fallback ??= new Camera());
	public Ray ScreenPointToRay(Vector3 pos) => new Ray(new Vector3(pos.x, pos.y, -1000f), Vector3.forward);
}
