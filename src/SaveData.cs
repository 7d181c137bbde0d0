/// <summary>
/// Saved as JSON; no initialisers: a missing field reads as its default.
/// </summary>
[System.Serializable]
public class HiddenWord
{
	public int[] hw;
}

[System.Serializable]
public class store
{
	public int curCh, curLv, lastCh, lastLv, allLv, lalv;
}

[System.Serializable]
public class storeT
{
	public string id;
	public int count;
	public string date;
	public int time;
	public bool endTime;
	public string type;
}
