/*
 * Opens the Android share chooser with a fixed text line plus a store link built from the app's
 * package name, started from the current Unity activity. The two public methods differ only in
 * that line. Each share first adds to a PlayerPrefs counter and sets the in-app openPortPurchase
 * flag, and only then makes the Java calls.
 */
using UnityEngine;

/// <summary>
/// Shares the game through the device's share sheet.
/// </summary>
public class GameShared : MonoBehaviour
{
	public static GameShared _gameshared;

	void Awake()
	{
		_gameshared = this;
	}

	public void ShareGameFull_Chapter()
	{
		ShareText("یک فصل دیگر را تمام کردم! تو هم بازی کن:");
	}

	public void ShareGameFull_Reward()
	{
		ShareText("با کلمه‌های بیشتر جایزه گرفتم! تو هم بازی کن:");
	}

	void ShareText(string text)
	{
		// Challenge and normal-level shares are counted under separate keys, chosen by
		// GameCenter.challengeTimer.
		string key = GameCenter.challengeTimer ? "share_ch" : "share_lv";
		PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + 1);

		string link = "https://cafebazaar.ir/app/" + RateGame.AndroidClass.appPackageName;
		// The Google Play link replaces the default link only when googleplay_support is set.
		if (GameCenter.googleplay_support)
		{
			link = "https://play.google.com/store/apps/details?id=" + RateGame.AndroidClass.appPackageName;
		}

		// Coming back from the share sheet should not show a fullscreen ad.
		if (InAppScript._inapp) InAppScript._inapp.openPortPurchase = true;

		// A failure in the Java bridge is only logged, and the counter and flag set above stay
		// changed.
		try
		{
			AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
			AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
			intent.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
			intent.Call<AndroidJavaObject>("setType", "text/plain");
			intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text + "\n" + link);
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, "اشتراک");
			activity.Call("startActivity", chooser);
		}
		catch (System.Exception e)
		{
			Debug.Log("Share: " + e.Message);
		}
	}
}
