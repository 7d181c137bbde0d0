using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using MD.PersianDateTime;

// Shop, ads and offers: the defaults the server's config overwrites, the purchase message, the
// hint offer a package grants, the new-player and all-player offers, and the analytics events.
public partial class GameManager : MonoBehaviour {
	// Defaults until the server's config arrives (MobileAds.ServerMessageUpdate overwrites them).
	public static int startupNewBanner = 5;
	public static int videoProcessLevel = 0;
	public static int fu_admax = 3;
	public static float ful_adtime = 60;

	// Saved end of the new-player offer, so its countdown runs on across restarts.
	private const string userOfferKey = "nuoff";

	public void AddHintOffer(int seconds) {
		if (offer_store == null) {
			offer_store = new storeT();
		}

		// Nothing else gives this offer a discount; half price when none is kept from a
		// server offer.
		if (offer_store.count <= 0) {
			offer_store.count = 50;
		}
		offer_store.date = DateTime.Now.AddSeconds(seconds).ToString(System.Globalization.CultureInfo.InvariantCulture);
		offer_store.time = seconds;
		offer_store.endTime = false;
		// "noti" offers are kept when the server has no active offer.
		offer_store.type = "noti";
		GameCenter.SaveGame("offst", JsonUtility.ToJson(offer_store));

		hint_show_timer = true;
		StartCoroutine(HintOfferSetup());
	}

	public void PurchaseCompletedMessage(int coins) {
		msgClass msg_class = new msgClass();
		msg_class.cancel_button = false;
		msg_class.message_id = "PurchaseDone";
		msg_class.title_text = "خرید سکه";
		msg_class.ok_button_text = "قبول";
		msg_class.description_text = "خرید با موفقیت انجام شد.";
		msg_class.coins_ui = true;
		msg_class.coins_ui_text = "+" + coins;

		MessageScript._message.ShowNewMessage(msg_class);
	}

	void start_store_time() {
		first_time_store = Time.unscaledTime;
	}

	// New-player offer: from level newuser_shop_level on, for newuser_package_time seconds
	// counted from the first level that qualifies, until the player buys coins.
	void SpecialOfferForUser() {
		if (!userSpecialOffer) {
			return;
		}

		bool paid = InAppScript._inapp && InAppScript._inapp.GetGamePay();
		if (!GameCenter.newuser_shop_package || paid || GameCenter.newuser_package_time <= 0
			|| fakeLevel < GameCenter.newuser_shop_level) {
			userSpecialOffer.gameObject.SetActive(false);
			return;
		}

		string endText = GameCenter.LoadGame(userOfferKey, string.Empty);
		if (endText == string.Empty) {
			endText = DateTime.Now.AddSeconds(GameCenter.newuser_package_time).ToString(System.Globalization.CultureInfo.InvariantCulture);
			GameCenter.SaveGame(userOfferKey, endText);
		}

		int remaining = (int)(StringToDateTime(endText) - DateTime.Now).TotalSeconds;
		if (remaining <= 0) {
			userSpecialOffer.gameObject.SetActive(false);
			return;
		}

		offer_win = userSpecialOffer;
		offer_win.gameObject.SetActive(true);
		user_offer_time = new chtime(remaining, true);
	}

	void SpecialOfferForUserUpdate() {
		if (!offer_win || user_offer_time == null || user_offer_time.timeout) {
			return;
		}

		user_offer_time.TextUpdate(offer_win.textUI, false);
		if (user_offer_time.timeout) {
			CloseUserOffer();
		}
	}

	public void CloseUserOffer() {
		if (offer_win) {
			offer_win.gameObject.SetActive(false);
		}
		offer_win = null;
		user_offer_time = null;
	}

	// All-player offer: shown while the server's config names a special package.
	IEnumerator SpecialOfferForAll() {
		if (!allSpecialOffer) {
			yield break;
		}

		// The flags come from the server's config, so wait for it as HintOfferSetup does.
		while (!MobileAds.mobile_ads || !MobileAds.mobile_ads.loadMessageData) {
			yield return new WaitForEndOfFrame();
		}

		if (!GameCenter.special_shop_package) {
			allSpecialOffer.gameObject.SetActive(false);
			yield break;
		}

		all_offer_win = allSpecialOffer;
		if (!string.IsNullOrEmpty(GameCenter.special_shop_name)) {
			all_offer_win.SetText(GameCenter.special_shop_name);
		}
		all_offer_win.itemID = GameCenter.special_shop_package_id;
		all_offer_win.gameObject.SetActive(true);
	}

	public void CloseAllOffer() {
		if (all_offer_win) {
			all_offer_win.gameObject.SetActive(false);
		}
		all_offer_win = null;
	}

	/*Analytics: GameCenter.OnSendAnalyticsEvent catches its own errors*/
	void send_chapter_detail() {
		GameCenter.OnSendAnalyticsEvent("Chapters", "Chapter " + chapterNumber + " Level " + levelNumber, GameCenter.market_name, fakeLevel);
	}

	void send_hint_detail() {
		GameCenter.OnSendAnalyticsEvent("Hints", "Level " + fakeLevel, "Coins " + GameCenter.w_coins, PlayerPrefs.GetInt("glvl", 0));
	}

	// Seconds spent on the level just completed.
	void send_time_detail() {
		GameCenter.OnSendAnalyticsEvent("LevelTime", "Level " + fakeLevel, GameCenter.market_name, (long)(Time.unscaledTime - first_time_store));
	}

	public void send_shop_detail(string detail) {
		GameCenter.OnSendAnalyticsEvent("Shop", detail, "Level " + fakeLevel, GameCenter.LoadGame("priceCo", 0));
	}

	// mode 1: free hint coins, 2: free challenge replay.
	public void send_videoad_detail(int mode) {
		string action = "Mode " + mode;
		if (mode == 1) {
			action = "HintCoins";
		} else if (mode == 2) {
			action = "ChallengeReplay";
		}
		GameCenter.OnSendAnalyticsEvent("VideoAds", action, "Level " + fakeLevel, PlayerPrefs.GetInt("vads", 0));
	}
}
