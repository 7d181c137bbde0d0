using UnityEngine;

public static class GameCenter
{
	public const string market_name = "bazaar";

	// Build flag (the GooglePlay build property defines GOOGLEPLAY) and the values the server's config sets (MobileAds.ServerMessageUpdate).
#if GOOGLEPLAY
	public static bool googleplay_support = true;
#else
	public static bool googleplay_support = false;
#endif
	public static bool locked_shop, force_direct_purchase, zarinpal_method, push_new_update;
	public static int max_video_ads;
	public static string package_installed = string.Empty;
	public static string groupKey = string.Empty, groupKeyStore = string.Empty;
	public static bool newuser_shop_package;
	public static int newuser_shop_level, newuser_package_time;
	public static int special_shop_package_id;
	public static bool special_shop_package;
	public static string special_shop_shortname = string.Empty, special_shop_name = string.Empty;

	public static bool challengeTimer;
	public static chtag new_chtag = new chtag();

	public static string passLock;
	public static bool tryDecrypt;
	public static string onesignal_userid = string.Empty;

	static bool? bazaarInstalled;
	public static bool bazaarBillingSupport
	{
		get { if (bazaarInstalled == null) bazaarInstalled = InAppScript.IsAppInstalled("com.farsitel.bazaar"); return bazaarInstalled.Value; }
		set { bazaarInstalled = value; }
	}

	public static class Audio
	{
		public static bool gameAudio = true, musicAudio = true;
	}

	public static int w_coins
	{
		get { return PlayerPrefs.GetInt("w_coins", 0); }
		set { PlayerPrefs.SetInt("w_coins", value); }
	}

	public static void SaveGame(string key, string value) { PlayerPrefs.SetString(key, value); }
	public static void SaveGame(string key, int value) { PlayerPrefs.SetInt(key, value); }
	public static string LoadGame(string key, string def) { return PlayerPrefs.GetString(key, def); }
	public static int LoadGame(string key, int def) { return PlayerPrefs.GetInt(key, def); }
	public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }

	public static void SetupEncryptValue()
	{
		// Saves and level data are plain values: nothing to set up.
	}

	public static string TryDecrypt_2V(string text) { return text; }

	public static TextAsset GetAssets(int chapter) { return Resources.Load<TextAsset>("chapter" + chapter); }

	public static TextAsset GetRoots(string name) { return Resources.Load<TextAsset>(name); }

	public static void SendTag(string key, int value)
	{
		try { Push.PushService.SendTag(key, value.ToString()); }
		catch (System.Exception e) { Debug.Log("SendTag: " + e.Message); }
	}

	public static void SetupUserID()
	{
		try { Push.PushService.GetUserId(id => onesignal_userid = id ?? string.Empty); }
		catch (System.Exception e) { Debug.Log("SetupUserID: " + e.Message); }
	}

	public static void OnSendAnalyticsEvent(string category, string action, string label, long value)
	{
		try { Push.PushService.SendEvent(category, action, label, value); }
		catch (System.Exception e) { Debug.Log("Analytics: " + e.Message); }
	}

	public static void OnSendAnalyticsVersion()
	{
		OnSendAnalyticsEvent("Version", "Version " + Application.version, market_name, -1);
	}
}
