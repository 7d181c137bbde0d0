/*
 * Serializable shapes for chapter and level word data, word meanings, reward entries and chapter
 * counts. chpN groups the scene references, sprites and limits for a chapter menu.
 */
using UnityEngine;

[System.Serializable]
public class chapterM
{
	public wordCA[] levels;
}
[System.Serializable]
public class chapterM2
{
	public wordCA2[] levels;
}

[System.Serializable]
public class wordCA
{
	public string id;
	public string mainWordText;
	/// <summary>
	/// startChallenge and endChallenge are the only fields that wordCA has and wordCA2 lacks. They
	/// are what separate chapterM levels from chapterM2 levels.
	/// </summary>
	public int starsNumber, startChallenge, endChallenge;
	public string[] words;
	public string[] hiddenWord;
}
[System.Serializable]
public class wordCA2
{
	public string id;
	public string mainWordText;
	public int starsNumber;
	public string[] words;
	public string[] hiddenWord;
}
[System.Serializable]
public class wdic
{
	public wmean[] wordsMean;
}
[System.Serializable]
public class wmean
{
	public string name, mean;
}
[System.Serializable]
public class wordCB
{
	public bool enabled;
	public string mainAnswer;
}
[System.Serializable]
public class chStr
{
	public int words,hideWords;
	public int[] levels;
}

[System.Serializable]
public class rewUp
{
	public string version;
	public int reward;
	public string code;
}
[System.Serializable]
public class chpN
{
	public GameObject mainRoot, chapterRoot,loadingUI;
	public ItemScript newChapter, levelChapterUI;
	/// <summary>
	/// NonSerialized keeps chapters out of Unity's serialized data, so it gets no inspector value
	/// and must be assigned by code, unlike levels.
	/// </summary>
	[System.NonSerialized]
	public ItemScript[] chapters;
	public ItemScript[] levels;
	public RectTransform content;
	public Sprite restart, start, startOff, flagOn, flagOff;
	public int maxChapters = 10;
	public int maxChallenges = 10;
}
