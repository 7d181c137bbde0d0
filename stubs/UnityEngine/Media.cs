// Stand-in for the Unity engine: Animator, AudioSource/AudioClip, ParticleSystem, LineRenderer, Sprite, Texture2D (state only).
using System.Collections.Generic;

namespace UnityEngine;

public class Texture : Object { public int width, height; }
public class Texture2D : Texture
{
	public Texture2D(int width, int height) { this.width = width; this.height = height; }
}

public class Sprite : Object
{
	public Texture2D texture { get; private set; }
	public Rect rect { get; private set; }
	public Vector2 pivot { get; private set; }
	/// <summary>
	/// pixelsPerUnit is ignored and not kept in this stub, while Unity stores it on the sprite as
	/// its pixelsPerUnit.
	/// </summary>
	public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
		new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
}


public class AudioClip : Object
{
	public float length;
	public AudioClip() { }
	public AudioClip(string name, float length = 1f) { this.name = name; this.length = length; }
}

public class AudioSource : Behaviour
{
	public AudioClip clip;
	/// <summary>
	/// time is only reset to 0 here and never advances during playback, while Unity's
	/// AudioSource.time reports the current playback position.
	/// </summary>
	public float volume = 1f, pitch = 1f, time;
	public bool loop, mute, playOnAwake = true;
	/// <summary>Clips given to PlayOneShot, in order (inspection).</summary>
	public List<AudioClip> oneShots = new List<AudioClip>();
	bool playing;
	float startedAt, pausedAt = -1;
	/// <summary>A clip that does not loop stops once its length has played (unscaled time).</summary>
	public bool isPlaying => playing && pausedAt < 0 && (loop || Time.unscaledTime - startedAt < clip.length);
	public void Play() { playing = clip != null; time = 0; startedAt = Time.unscaledTime; pausedAt = -1; }
	public void Stop() { playing = false; time = 0; pausedAt = -1; }
	public void Pause() { if (isPlaying) pausedAt = Time.unscaledTime; }
	public void UnPause() { if (pausedAt >= 0) { startedAt += Time.unscaledTime - pausedAt; pausedAt = -1; } }
	public void PlayOneShot(AudioClip c) => oneShots.Add(c);
	/// <summary>
	/// volumeScale is ignored in this stub; Unity plays the one shot at volume multiplied by
	/// volumeScale.
	/// </summary>
	public void PlayOneShot(AudioClip c, float volumeScale) => oneShots.Add(c);
}

public class Animator : Behaviour
{
	/// <summary>Last state given to Play/CrossFade (inspection).</summary>
	public string state;
	public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
			public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => state = stateName;
	public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => state = stateName;
	public void SetTrigger(string n) => parameters[n] = true;
	public void SetBool(string n, bool v) => parameters[n] = v;
}

public class ParticleSystem : Component
{
	public bool isPlaying { get; private set; }
	public void Play() => Play(true);
	public void Play(bool withChildren) => isPlaying = true;
	public void Stop() => Stop(true);
	public void Stop(bool withChildren) => isPlaying = false;
}

	public class LineRenderer : Component
{
	public List<Vector3> points = new List<Vector3>();
	public int positionCount
	{
		get => points.Count;
		set { while (points.Count > value) points.RemoveAt(points.Count - 1); while (points.Count < value) points.Add(Vector3.zero); }
	}
	public void SetVertexCount(int count) => positionCount = count;
	public void SetPosition(int index, Vector3 position) => points[index] = position;
}
