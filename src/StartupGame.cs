using UnityEngine;

/// <summary>
/// Kept across scenes: the fade cover, the daily challenge days and the data the host assigns.
/// </summary>
public class StartupGame : MonoBehaviour
{
	public static StartupGame _startupGame;

	public GameObject fadePanel;
	public Vector2[] challenges;
	public TextAsset allchapters_split;
	public rewUp updateReward;

	void Awake()
	{
		_startupGame = this;
		DontDestroyOnLoad(gameObject);
	}

	public void FadePage(bool cover)
	{
		if (fadePanel) fadePanel.SetActive(cover);
	}

	public void PackageInstalled()
	{
		if (string.IsNullOrEmpty(GameCenter.package_installed) || !InAppScript._inapp) return;
		bool installed = InAppScript._inapp.CustomInAppInstalled(GameCenter.package_installed);
		GameCenter.OnSendAnalyticsEvent("Markets_" + GameCenter.market_name, GameCenter.package_installed + ": " + installed, null, -1);
	}
}
