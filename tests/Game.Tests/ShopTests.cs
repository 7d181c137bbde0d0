/*
 * Checks the shop and ads: store purchases through the billing plugin, web purchases that the
 * local server confirms after the app resumes, typed transaction ids, purchase validation, package
 * tables, rewarded videos with their daily limit, native and fullscreen ads, and the banner event
 * share. Menu seeds a save that opens the menu with no daily chest due, and Record reads the
 * purchase the game last posted to a given server path.
 */
using System;
using System.Globalization;
using System.Linq;
using Tapsell;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Computed once when the class loads; the invariant culture keeps the saved text independent
	/// of the machine's locale.
	/// </summary>
	static readonly string tomorrow = DateTime.Now.AddDays(1).ToString(CultureInfo.InvariantCulture);

	// A menu save (no daily chest due); webBuild: a GooglePlay build, whose shop pays through the web.
	static void Menu(int allLevel = 4, int coins = 100, bool webBuild = false, int bought = 0)
	{
		// googleplay_support is set inside the save callback, which Play.Start runs after
		// ResetStatics, so the reset does not undo it.
		Play.Start(save: s => {
			Play.SaveAt(s, 1, 1, allLevel, coins);
			s["dtr"] = tomorrow;
			s["purcu"] = bought;
			GameCenter.googleplay_support = webBuild;
		});
	}

	/// <summary>
	/// Takes the last record whose path ends with the given one and returns its purchaseClass
	/// field; it throws if no such record exists.
	/// </summary>
	static string Record(string path) => Play.Server.Purchases.Last(p => p.Path.EndsWith(path)).Form["purchaseClass"];

	[Fact]
	public void BazaarPurchaseIsRefusedUnpaidAndPaidGivesCoinsOfferAndRecord()
	{
		// Marks the store app as installed for this test; the finally clears it so later tests do
		// not see it.
		Environment.SetEnvironmentVariable("ANDROID_INSTALLED_PACKAGES", "com.farsitel.bazaar");
		try {
			Menu();
			Host.Tap("OpenShop");
			Host.Tap("CloseShop");
			Assert.False(Play.GM.gameShopPanel.gameObject.activeSelf);
			Host.Tap("OpenShop");
			Assert.True(Play.GM.gameShopPanel.eventShow[6].activeSelf);
			// Without PayNextPurchase, package 2 is refused: the coins stay 100 and the shop stays
			// open.
			Host.Tap("OpenPackage", "2");
			Host.Wait(1);
			Assert.Equal(100, GameCenter.w_coins);
			Assert.True(Play.GM.gameShopPanel.gameObject.activeSelf);
			// Lets the next purchase succeed; package 10 then adds 4500 coins, closes the shop,
			// lowers hintCoins below 120 and shows the hint offer.
			Soomla.Store.SoomlaStore.PayNextPurchase();
			Host.Tap("OpenPackage", "10");
			Host.Wait(3);
			Assert.Equal(100 + 4500, GameCenter.w_coins);
			Assert.False(Play.GM.gameShopPanel.gameObject.activeSelf);
			Assert.True(GameManager.hintCoins < 120);
			Assert.True(Play.GM.hintOffer.gameObject.activeSelf);
			string record = Record("/Purchase.php");
			Assert.Contains("\"packageName\": \"specialcoins\"", record);
			Assert.Contains("\"price\": 7000", record);
			Assert.Contains("\"buy\": 4500", record);
			Play.NoErrors();
		} finally {
			Environment.SetEnvironmentVariable("ANDROID_INSTALLED_PACKAGES", null);
		}
	}

	[Fact]
	public void WebPurchaseOpensTheGatewayAndConfirmsAfterResume()
	{
		Menu(allLevel: 10, webBuild: true);
		Host.Tap("OpenShop");
		Host.Tap("OpenPackage", "3");
		Host.Wait(1);
		GameServer.Transaction t = Play.Server.Transactions.Last();
		// The gateway link ends with the server's transaction id.
		Assert.Equal("https://pay.ir/payment/gateway/" + t.Id, Application.openedURLs.Last());
		// The player stays at the gateway for 90 seconds and is paid before resuming; on resume
		// the game credits 1920 coins for package 3 and resets "tranid" to "0".
		Engine.SendApplicationPause(true);
		Host.Wait(90);
		Play.Server.MarkPaid(t.Id);
		Engine.SendApplicationPause(false);
		Host.Wait(3);
		Assert.Equal(100 + 1920, GameCenter.w_coins);
		Assert.Equal("0", GameCenter.LoadGame("tranid", "0"));
		Assert.Contains("\"packageName\": \"coins_03\"", Record("/Purchase_GooglePlay.php"));
		// The time at the gateway is not a long pause: no fullscreen ad.
		Assert.DoesNotContain(TapsellPlus.Log, l => l.StartsWith("show"));
		// Checks that no engine errors were logged during the purchase.
		Play.NoErrors();
	}

	[Fact]
	public void UnpaidWebPurchaseFailsAndIsConfirmedOnTheNextTry()
	{
		Menu(webBuild: true);
		Host.Tap("OpenPackage", "3");
		Host.Wait(1);
		// Resuming at once, before payment, gives the failure message and no coins.
		Engine.SendApplicationPause(true);
		Engine.SendApplicationPause(false);
		Host.Wait(2);
		Assert.Equal("پرداخت ناموفق: پرداخت کامل انجام نشد!", Play.Message);
		Assert.Equal(100, GameCenter.w_coins);
		// Once paid, the next tap confirms the pending transaction instead of opening a new one:
		// the transaction count is unchanged and the coins are package 3's 1920, not package 1's.
		Play.Server.MarkPaid(Play.Server.Transactions.Last().Id);
		int count = Play.Server.Transactions.Count;
		Host.Tap("OpenPackage", "1");
		Host.Wait(3);
		Assert.Equal(100 + 1920, GameCenter.w_coins);
		Assert.Equal(count, Play.Server.Transactions.Count);
	}

	[Fact]
	public void TypedTransactionIdIsCheckedAndAMalformedOneDropped()
	{
		Menu(webBuild: true);
		Host.Tap("OpenPackage", "4");
		Host.Wait(1);
		long id = Play.Server.Transactions.Last().Id;
		Play.Server.MarkPaid(id);
		// The pending id is lost with the new install, so the player types it in.
		Menu(webBuild: true); // the game was closed at the gateway: a new install
		var field = new GameObject("TransField").AddComponent<UnityEngine.UI.InputField>();
		int requests = Play.Server.Requests.Count;
		// Each malformed entry is cleared without showing the loading panel, and after a wait the
		// server's request count is unchanged.
		foreach (string bad in new[] { "12 34", "12.5", "12", "" }) {
			field.text = bad;
			Host.Tap("SetupPurchaseTransaction", "TransField");
			Assert.Equal("", field.text);
			Assert.False(Play.GM.loadingDisplayPanelB.activeSelf);
		}
		Host.Wait(1);
		Assert.Equal(requests, Play.Server.Requests.Count);
		// A well-formed but unknown id reaches the server and comes back invalid; the real id then
		// credits package 4's 4320 coins.
		field.text = "99999";
		Host.Tap("SetupPurchaseTransaction", "TransField");
		Host.Wait(1);
		Assert.Equal("پیگیری خرید: تراکنش وارد شده نامعتبر است.", Play.Message);
		field.text = id.ToString();
		Host.Tap("SetupPurchaseTransaction", "TransField");
		Host.Wait(2);
		Assert.Equal(100 + 4320, GameCenter.w_coins);
	}

	[Theory]
	[InlineData("fan96", "BZ123", "BZ123", true)]
	[InlineData("other", "BZ123", "BZ123", false)]
	[InlineData("fan96", "BZ123", "BZ124", false)]
	[InlineData("fan96", "BZ", "BZ", false)]
	public void PurchaseValidation(string payload, string token, string order, bool valid)
	{
		Menu();
		purC p = new purC { id = "coins_01", payload = payload, purchaseToken = token, orderId = order };
		// Only the first row passes: another payload, an order id unlike the token, or the short
		// token BZ each fail; a valid coins_01 purchase adds 360 to the 100 coins.
		Assert.Equal(valid, InAppScript._inapp.CheckValidation(p));
		InAppScript._inapp.InAppPurchaseCompleted(p);
		Host.Wait(1);
		Assert.Equal(valid ? 460 : 100, GameCenter.w_coins);
	}

	[Fact]
	public void PackageNamesPricesAndCoinsAgree()
	{
		Menu();
		GameManager gm = Play.GM;
		InAppScript app = InAppScript._inapp;
		// Each id must round-trip through its package name and its toman price, and the rial price
		// is ten times the toman one.
		foreach (int id in new[] { 1, 2, 3, 4, 5, 6, 7, 8, 10, 11 }) {
			Assert.Equal(id, app.GetPackageId(app.GetPackageName(id)));
			Assert.Equal(id, gm.GetTomanPricePackage(gm.GetPricePackage(id)));
			Assert.Equal(id, gm.GetRialPricePackage(gm.GetPricePackage(id) * 10));
		}
	}

	[Fact]
	public void FreeCoinsVideoGivesFortyCoinsThenWaitsItsPauseTime()
	{
		Menu();
		// After 34 seconds the free-coins button shows; OK plays the video, adds 40 coins, counts
		// one play in "dvt" and hides the button for 60 seconds.
		Host.Wait(34);
		Assert.True(Play.GM.freeHintsButton.activeSelf);
		Host.Tap("FreeHints");
		Host.Tap("MessageScript.OnOK");
		Host.Wait(2);
		Assert.Equal(140, GameCenter.w_coins);
		Assert.Equal(1, PlayerPrefs.GetInt("dvt", 0));
		Assert.False(Play.GM.freeHintsButton.activeSelf);
		Host.Wait(60);
		Assert.True(Play.GM.freeHintsButton.activeSelf);
		Play.NoErrors();
	}

	[Theory]
	[InlineData(10, 9, true)]
	[InlineData(10, 10, false)]
	[InlineData(0, 0, false)]
	public void VideoDailyLimit(int max, int played, bool allowed)
	{
		// The play count is seeded in "dvt"; max_video_ads is set after Start, since Start resets
		// statics. A video is allowed only while plays are below the maximum, so a maximum of 0
		// allows none.
		Play.Start(save: s => { Play.SaveAt(s, 1, 1, 4); s["dtr"] = tomorrow; s["dvt"] = played; });
		GameCenter.max_video_ads = max;
		Assert.Equal(allowed, MobileAds.mobile_ads.GetVideoPlayTime());
		Host.Wait(40);
		Assert.Equal(allowed, Play.GM.freeHintsButton.activeSelf);
	}

	[Fact]
	public void VideoStartsAFreeChallengeReplay()
	{
		Menu(allLevel: 40);
		Host.Tap("Menu_OpenDailyChallenge");
		Host.Tap("FreeReplayChallenge");
		Host.Tap("MessageScript.OnOK");
		// The replay starts the challenge scene at build index 2 with re_video 1 and no coins
		// spent.
		Host.Wait(4);
		Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
		Assert.True(GameCenter.challengeTimer);
		Assert.Equal(1, GameCenter.new_chtag.re_video);
		Assert.Equal(100, GameCenter.w_coins);
		Play.NoErrors();
	}

	[Fact]
	public void NativeAdsFillAndClickAndAFullscreenAdEndsEveryThirdLevel()
	{
		Menu(allLevel: 10);
		Host.Tap("StartGame");
		Host.Wait(65);
		// The in-level panel is filled by the banner loop once its ads_timer has passed.
		Assert.NotEmpty(Play.GM.naitveAds2Panel.textUI.text);
		// Finishing each of three levels shows a filled native panel; no fullscreen show is logged
		// until after the third.
		for (int i = 0; i < 3; i++) {
			Assert.DoesNotContain(TapsellPlus.Log, l => l.StartsWith("show"));
			foreach (string w in Play.Words) Host.Swipe(w);
			Host.Wait(3);
			Assert.True(Play.GM.naitveAdsPanel.gameObject.activeSelf);
			Assert.NotEmpty(Play.GM.naitveAdsPanel.textUI.text);
			Host.Tap("NextMainLevels");
			Host.Wait(3);
		}
		Assert.Contains(TapsellPlus.Log, l => l.StartsWith("show"));
		// Going back to the menu shows the native panel again, and clicking it logs the ad's id.
		Host.Tap("PreviousPage");
		Host.Wait(3);
		Assert.True(Play.GM.naitveAdsPanel.gameObject.activeSelf);
		Host.Tap("OnNativeClick");
		Assert.Contains("native ad clicked: " + MobileAds.nativeAd.adId, TapsellPlus.Log);
		Play.NoErrors();
	}

	[Theory]
	[InlineData(10, 0, 61, true)]
	[InlineData(10, 0, 30, true)]
	[InlineData(10, 500, 61, false)]
	[InlineData(3, 0, 61, false)]
	public void AdsAfterALongPauseAndOnMenuReturnOnlyForNonBuyersPastTheFirstLevels(int allLevel, int bought, int away, bool ads)
	{
		// The rows are a player who qualifies for ads (away 61 or 30 seconds), a buyer with 500 in
		// "purcu", and a save at level 3; a fullscreen ad on resume also needs the pause to last
		// at least ful_adtime, while the menu's native panel depends only on qualifying.
		Menu(allLevel, bought: bought);
		Engine.SendApplicationPause(true);
		Host.Wait(away);
		Engine.SendApplicationPause(false);
		Host.Wait(2);
		Assert.Equal(ads && away >= GameManager.ful_adtime, TapsellPlus.Log.Any(l => l.StartsWith("show")));
		Host.Tap("StartGame");
		Host.Wait(3);
		Host.Tap("PreviousPage");
		Host.Wait(3);
		Assert.Equal(ads, Play.GM.naitveAdsPanel.gameObject.activeSelf);
	}

	[Theory]
	[InlineData(0, 0, 0)]
	[InlineData(50, 400, 600)]
	[InlineData(100, 1000, 1000)]
	public void BannerEventShareFollowsItsPercent(int percent, int min, int max)
	{
		Menu();
		MobileAds.mobile_ads.evrevio_banner_ads = percent;
		// Reads getBannerAdsEvent 1000 times: 0 percent must give no hits, 100 percent all hits,
		// and 50 percent between 400 and 600.
		int hits = Enumerable.Range(0, 1000).Count(i => MobileAds.mobile_ads.getBannerAdsEvent);
		Assert.InRange(hits, min, max);
	}
}
