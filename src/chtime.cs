using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A countdown, started at construction. With realTime it runs on the wall clock towards a
/// fixed end (offers); otherwise it counts game time (the challenge). TextUpdate advances it
/// and shows the time left.
/// </summary>
public class chtime {
	private float remaining;
	private bool realTime;
	private DateTime endTime;
	private bool paused;
	private bool ended;

	public chtime(int seconds, bool realTime) {
		this.realTime = realTime;
		remaining = Mathf.Max(0, seconds);
		endTime = DateTime.Now.AddSeconds(remaining);
	}

	public bool timeout {
		get {
			return ended;
		}
	}

	/// <summary>
	/// Advances the countdown unless paused, then writes the time left, e.g. "01:30" (hours are
	/// added from one hour up). The flag is not used.
	/// </summary>
	public void TextUpdate(Text ui, bool flag) {
		if (!paused && !ended) {
			if (realTime) {
				remaining = (float)(endTime - DateTime.Now).TotalSeconds;
			} else {
				remaining -= Time.deltaTime;
			}

			if (remaining <= 0) {
				remaining = 0;
				ended = true;
			}
		}

		if (ui != null) {
			ui.text = TimeText();
		}
	}

	public void PauseTimer(bool pause) {
		if (pause == paused) {
			return;
		}
		paused = pause;

		// A wall-clock timer keeps its time left while paused, so its end moves on resume.
		if (realTime && !ended) {
			if (pause) {
				remaining = Mathf.Max(0, (float)(endTime - DateTime.Now).TotalSeconds);
			} else {
				endTime = DateTime.Now.AddSeconds(remaining);
			}
		}
	}

	private string TimeText() {
		int total = Mathf.FloorToInt(remaining);
		int hours = total / 3600;
		int minutes = (total % 3600) / 60;
		int seconds = total % 60;

		if (hours > 0) {
			return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
		}
		return minutes.ToString("00") + ":" + seconds.ToString("00");
	}
}
