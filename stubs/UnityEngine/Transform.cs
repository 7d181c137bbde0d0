// Stand-in for the Unity engine: Transform / RectTransform (stored values; world position follows parents' position, scale and z rotation; no layout).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
	internal readonly List<Transform> children = new List<Transform>();
	internal Transform par;
	internal Vector3 localPos;
	public Vector3 localScale = Vector3.one;
	public Vector3 localEulerAngles;

	public Transform parent { get => par; set => SetParent(value, true); }
	public Transform root { get { var t = this; while (t.par != null) t = t.par; return t; } }
	public Vector3 localPosition { get => localPos; set => localPos = value; }
	public Vector3 position
	{
		get => par == null ? localPos : par.position + par.Turn(Vector3.Scale(par.lossyScale, localPos), 1);
		set
		{
			if (par == null) { localPos = value; return; }
			Vector3 d = par.Turn(value - par.position, -1), s = par.lossyScale;
			localPos = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
		}
	}
	public Vector3 lossyScale => par == null ? localScale : Vector3.Scale(par.lossyScale, localScale);
	// Turns v by this transform's world rotation about z (sign -1: back); only 2D rotation is modelled.
	Vector3 Turn(Vector3 v, int sign)
	{
		float a = sign * eulerAngles.z * Mathf.Deg2Rad, c = MathF.Cos(a), n = MathF.Sin(a);
		return new Vector3(v.x * c - v.y * n, v.x * n + v.y * c, v.z);
	}
	public Vector3 eulerAngles
	{
		get => par == null ? localEulerAngles : par.eulerAngles + localEulerAngles;
		set => localEulerAngles = par == null ? value : value - par.eulerAngles;
	}
	public Quaternion rotation { get => Quaternion.Euler(eulerAngles); set => eulerAngles = value.eulerAngles; }
	public Quaternion localRotation { get => Quaternion.Euler(localEulerAngles); set => localEulerAngles = value.eulerAngles; }

	public void SetParent(Transform p) => SetParent(p, true);
	public void SetParent(Transform p, bool worldPositionStays)
	{
		if (p == par) return;
		for (var t = p; t != null; t = t.par) if (t == this) return;
		Vector3 pos = position, rot = eulerAngles;
		Engine.ChangeActive(gameObject, () =>
		{
			par?.children.Remove(this);
			par = p;
			p?.children.Add(this);
		});
		// Only position and rotation are restored; localScale is kept as it was, so world scale
		// changes under a scaled parent, while Unity also adjusts the scale.
		if (worldPositionStays) { position = pos; eulerAngles = rot; }
	}
	public int childCount => children.Count;
	public Transform GetChild(int index) => children[index];
	public Transform Find(string n)
	{
		Transform cur = this;
		foreach (var part in n.Split('/'))
		{
			Transform next = null;
			foreach (var c in cur.children) if (c.name == part) { next = c; break; }
			if (next == null) return null;
			cur = next;
		}
		return cur;
	}
	public int GetSiblingIndex() => par == null ? 0 : par.children.IndexOf(this);
	public void SetSiblingIndex(int i)
	{
		// A root transform is left where it is in this stub, while Unity reorders root objects
		// within their scene.
		if (par == null) return;
		par.children.Remove(this);
		par.children.Insert(System.Math.Clamp(i, 0, par.children.Count), this);
	}
	public void SetAsFirstSibling() => SetSiblingIndex(0);
	public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
	public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
}

public sealed class RectTransform : Transform
{
	public Vector2 sizeDelta = new Vector2(100, 100);
	public Vector2 anchoredPosition { get => localPos; set => localPos = new Vector3(value.x, value.y, localPos.z); }
	public Vector3 anchoredPosition3D { get => localPos; set => localPos = value; }
}
