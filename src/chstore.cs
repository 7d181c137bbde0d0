using UnityEngine;

/// <summary>
/// Today's challenge record, saved as JSON under "cht_name". The top-level fields are the saved
/// copy and mst is the working copy; GameManager.LoadChallengeData and SaveChallengeData copy
/// the five fields between them.
/// </summary>
[System.Serializable]
public class chstore {
	public Vector2 id;			// (chapter, level), 1-based
	public int len;				// special word count of the level
	public int points;			// today's best score
	public int max_points;		// today's target; 0 until today's challenge is first played
	public bool[] specials;		// one found flag per special word

	[System.NonSerialized]
	public Data mst = new Data();

	[System.Serializable]
	public class Data {
		public Vector2 id;
		public int len;
		public int points;
		public int max_points;
		public bool[] specials;
	}

	public int getChapter {
		get {
			return (int)mst.id.x;
		}
	}

	public int getLevel {
		get {
			return (int)mst.id.y;
		}
	}

	/// <summary>
	/// Runs after each load and save. It keeps id and the points, and only makes sure there is
	/// one flag per special word.
	/// </summary>
	public void Restart() {
		if (mst.specials == null || mst.specials.Length != mst.len) {
			bool[] flags = new bool[mst.len];
			if (mst.specials != null) {
				System.Array.Copy(mst.specials, flags, Mathf.Min(mst.specials.Length, flags.Length));
			}
			mst.specials = flags;
		}
	}

	/// <summary>
	/// True when the record names no level, so the caller replaces it.
	/// </summary>
	public bool GetCloseChallenge() {
		return mst.id.x < 1 || mst.id.y < 1;
	}

	public void SetLevels(int chapter, int level) {
		mst.id = new Vector2(chapter, level);
	}

	/// <summary>
	/// Sizes the special word flags to the level's count (flags found earlier today are kept)
	/// and saves the record.
	/// </summary>
	public void SpecialSetup(int count) {
		if (mst.specials == null || mst.specials.Length != count) {
			mst.specials = new bool[count];
		}
		mst.len = count;

		id = mst.id;
		len = mst.len;
		points = mst.points;
		max_points = mst.max_points;
		specials = mst.specials;

		GameCenter.SaveGame("cht_name", JsonUtility.ToJson(this));
	}
}
