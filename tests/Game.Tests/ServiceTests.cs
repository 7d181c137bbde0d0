/*
 * Drives the started game through Play and Host to check server-driven settings and messages,
 * timed offers, the Escape key's window list, outbound links, Persian text helpers, background
 * uploads and level saving. Each test opens with Play.Start, which wipes or seeds the save and
 * resets the game's statics, so a test depends on that call rather than on earlier tests. Parallel
 * runs are disabled for the assembly because the engine, the statics and the environment variables
 * are shared by the whole process. Until pairs real sleeps with short game waits so replies from
 * the local server can arrive between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UPersian.Utils;
using Xunit;

/// <summary>Server config and messages, offers, back key and dialogs, rate/email/share, Persian text, upload.</summary>
public class ServiceTests
{
	/// <summary>
	/// The address that the server's message is expected to open when its OK is tapped; the first
	/// test compares it with the last URL the game opened.
	/// </summary>
	const string News = "https://messages.example/news";

	/// <summary>
	/// Runs one frame after the key press so the game reads it, then waits half a second before the
	/// caller asserts on the result.
	/// </summary>
	static void Escape() { Input.PressKey(KeyCode.Escape); Engine.Frame(); Play.Wait(0.5f); }

	/// <summary>
	/// Polls done at most 100 times, each round sleeping 50 ms of real time and waiting 0.05 s in
	/// the game, so about 5 seconds at most; it never fails by itself, and the caller's assertion
	/// decides.
	/// </summary>
	static void Until(Func<bool> done) { for (int i = 0; i < 100 && !done(); i++) { System.Threading.Thread.Sleep(50); Play.Wait(0.05f); } }

	[Fact]
	public void ServerConfigSetsTheGameAndItsMessageShowsOnceAndTheUpdateButtonWhenTheVersionDiffers()
	{
		// A save at chapter 1 level 3 with 500 coins opens the menu; the asserted max_video_ads of
		// 10 and hintCoins of 60 are expected to come from the local server's config.
		Play.Start(save: s => Play.SaveAt(s, 1, 3, 3, 500));
		Play.Wait(2);
		Assert.StartsWith("خبر تازه", Play.Message);
		Assert.Equal(10, GameCenter.max_video_ads);
		Assert.Equal(60, GameManager.hintCoins);
		Assert.False(GameCenter.push_new_update);
		Assert.False(Play.GM.newUpdateButton.activeSelf);
		Host.Tap("MessageScript.OnOK");
		// OK stores the message's stamp in "gdstr" and opens its link; the restart below shows no
		// message because the stored stamp now matches.
		Assert.Equal("2024-01-01 00:00:00", PlayerPrefs.GetString("gdstr"));
		Assert.Equal(News, Application.openedURLs.Last());
		Play.Restart();
		Play.Wait(2);
		Assert.Null(Play.Message);
		Play.NoErrors();

		// A version that differs from the server's turns on the update button; the finally clears
		// the variable even if the restart throws, so later launches use the default version.
		Environment.SetEnvironmentVariable("UNITY_APP_VERSION", "0.9");
		try {
			Play.Restart();
			Play.Wait(2);
		} finally {
			Environment.SetEnvironmentVariable("UNITY_APP_VERSION", null);
		}
		Assert.True(Play.GM.newUpdateButton.activeSelf);
		Assert.True(GameCenter.push_new_update);
		Play.NoErrors();
	}

	[Fact]
	public void GetComAnswersWithTheBodyOrFailsWithAnEmptyOne()
	{
		Play.Start(save: s => Play.SaveAt(s, 1, 3, 3));
		get_com com = new get_com();
		com.SetURL("http://messages.example/server/messages/message_01.txt");
		// A get_response of 0 means no answer yet, so the loop waits for 200 or a failure.
		Until(() => com.get_response != 0);
		Assert.Equal(200, com.get_response);
		Assert.Contains("مرحله", com.get_content);

		// Nothing listens on port 1, so the request fails with -1 and an empty body; the host is
		// pointed back at the local server afterwards.
		Environment.SetEnvironmentVariable("UNITY_WEB_HOST", "127.0.0.1:1");
		com.SetURL("http://messages.example/server/messages/message_01.txt");
		Until(() => com.get_response != 0);
		Assert.Equal(-1, com.get_response);
		Assert.Equal("", com.get_content);
		Environment.SetEnvironmentVariable("UNITY_WEB_HOST", "127.0.0.1:" + Play.Server.Port);
	}

	[Fact]
	public void HintOfferCountsDownIsKeptAcrossARestartAndStaysEnded()
	{
		Play.Start(save: s => Play.SaveAt(s, 1, 3, 3, 500));
		Play.Wait(2);
		Host.Tap("StartGame");
		Play.Wait(3);
		Assert.True(Play.GM.hintOffer.gameObject.activeSelf);
		Assert.Equal("60", Play.GM.hintOffer.mainTextUI.text);
		// The countdown is expected to start just under an hour, so its text begins with 59.
		Assert.StartsWith("59:", Play.GM.hintOffer.textUI.text);
		// The offer's state is saved under "offst" and must be read back unchanged after the
		// restart.
		string offer = GameCenter.LoadGame("offst", "");
		Play.Restart();
		Play.Wait(2);
		Assert.Equal(offer, GameCenter.LoadGame("offst", ""));
		Assert.Equal(60, GameManager.hintCoins);

		Host.Tap("StartGame");
		Play.Wait(3);
		// Taking the offer doubles hintCoins from 60 to 120 and marks endTime true in the save, so
		// the offer stays ended after the next restart.
		Host.Tap("AddHintOffer", "1");
		Until(() => !Play.GM.hintOffer.gameObject.activeSelf);
		Assert.False(Play.GM.hintOffer.gameObject.activeSelf);
		Assert.Equal(120, GameManager.hintCoins);
		Assert.Contains("\"endTime\":true", GameCenter.LoadGame("offst", ""));
		Play.Restart();
		Play.Wait(2);
		Assert.Equal(120, GameManager.hintCoins);
		Play.NoErrors();
	}

	[Fact]
	public void SpecialOffersShowForTheNewPlayerAndForAllAndClose()
	{
		Play.Start(save: s => Play.SaveAt(s, 1, 3, 3, 500));
		Play.Wait(2);
		ItemScript all = Play.GM.allSpecialOffer;
		Assert.True(all.gameObject.activeSelf);
		Assert.Equal("بسته ویژه", all.textUI.text);
		Assert.Equal(10, all.itemID);
		Host.Tap("CloseAllOffer");
		Assert.False(all.gameObject.activeSelf);

		Host.Tap("StartGame");
		Play.Wait(2);
		ItemScript user = Play.GM.userSpecialOffer;
		Assert.True(user.gameObject.activeSelf);
		Assert.StartsWith("23:59:", user.textUI.text);
		// The new-player offer's end time, saved under "nuoff", is kept across the restart rather
		// than started again.
		string end = GameCenter.LoadGame("nuoff", "");
		Play.Restart();
		Host.Tap("StartGame");
		Play.Wait(2);
		Assert.Equal(end, GameCenter.LoadGame("nuoff", ""));
		Assert.True(Play.GM.userSpecialOffer.gameObject.activeSelf);

		// Its time runs out while it is shown; before level 3 it does not show.
		Play.Start(save: s => { Play.SaveAt(s, 1, 3, 3); s["nuoff"] = DateTime.Now.AddSeconds(3).ToString(System.Globalization.CultureInfo.InvariantCulture); });
		Play.Wait(2);
		Host.Tap("StartGame");
		Play.Wait(2);
		Assert.True(Play.GM.userSpecialOffer.gameObject.activeSelf);
		// The end time was saved three seconds ahead, so it runs out while the panel is shown;
		// Until gives it up to about 5 seconds to hide.
		Until(() => !Play.GM.userSpecialOffer.gameObject.activeSelf);
		Assert.False(Play.GM.userSpecialOffer.gameObject.activeSelf);
		// A save at level 2 is below level 3, so the offer must stay hidden.
		Play.Start(save: s => Play.SaveAt(s, 1, 2, 2));
		Play.Wait(2);
		Host.Tap("StartGame");
		Play.Wait(2);
		Assert.False(Play.GM.userSpecialOffer.gameObject.activeSelf);
		Play.NoErrors();
	}

	[Fact]
	public void EscapeClosesTheNewestWindowThenAsksToQuit()
	{
		// Seeding "gdstr" with the stamp that OK stores keeps the server message from opening on
		// top of the menu.
		Play.Start(save: s => { Play.SaveAt(s, 1, 3, 3, 500); s["gdstr"] = "2024-01-01 00:00:00"; });
		Play.Wait(2);
		// The shop's close button takes it off the list; Escape then closes it when it is open again.
		Host.Tap("OpenShop");
		GameObject shop = Play.GM.gameShopPanel.gameObject;
		// Closing through EscapeScipt takes the shop off escapeList, so reopening it must add it
		// back for Escape to find.
		shop.GetComponent<EscapeScipt>().Close(shop);
		Assert.DoesNotContain(shop, Play.GM.escapeList);
		Host.Tap("OpenShop");
		// The order is: the shop (newest), then the special offer behind it, then, with the list
		// empty, the quit question; another Escape dismisses it, Cancel leaves the game running,
		// and only OK requests quit.
		Escape();
		Assert.False(Play.GM.gameShopPanel.gameObject.activeSelf);
		Assert.True(Play.GM.allSpecialOffer.gameObject.activeSelf);
		Escape();
		Assert.False(Play.GM.allSpecialOffer.gameObject.activeSelf);
		Escape();
		Assert.Equal("تایید خروج: میخواهی از بازی خارج شوی؟", Play.Message);
		Escape();
		Assert.Null(Play.Message);
		Escape();
		Host.Tap("MessageScript.OnCancel");
		Assert.Null(Play.Message);
		Assert.False(Application.quitRequested);
		Escape();
		Host.Tap("MessageScript.OnOK");
		Assert.True(Application.quitRequested);
		Play.NoErrors();
	}

	[Fact]
	public void EscapeInTheChallengeAsksToLeaveItAndYesGoesHome()
	{
		Play.Start(save: s => { Play.SaveAt(s, 3, 2, 40, 100); s["dtr"] = DateTime.Now.AddDays(1).ToString(System.Globalization.CultureInfo.InvariantCulture); s["gdstr"] = "2024-01-01 00:00:00"; });
		Play.Wait(2);
		Host.Tap("Menu_OpenDailyChallenge");
		Host.Tap("Menu_StartDailyChallenge");
		Play.Wait(4);
		// Closes at most five windows still on the list so that the next Escape reaches the
		// leave-challenge question.
		for (int i = 0; i < 5 && Play.GM.escapeList.Count > 0; i++) Escape();
		Escape();
		Assert.StartsWith("خروج از چالش", Play.Message);
		Host.Tap("MessageScript.OnOK");
		Play.Wait(3);
		// Leaving the challenge is expected to load the scene at build index 1 and stop
		// challengeTimer without quitting.
		Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
		Assert.False(GameCenter.challengeTimer);
		Assert.False(Application.quitRequested);
		Play.NoErrors();
	}

	[Fact]
	public void RateEmailInstagramAndShareOpenTheirPages()
	{
		Play.Start(save: s => { Play.SaveAt(s, 1, 2, 2, 100); s["gdstr"] = "2024-01-01 00:00:00"; });
		Play.Wait(2);
		Host.Tap("SendEmail");
		Assert.StartsWith("mailto:support@mail.example?subject=", Application.openedURLs.Last());
		// The mail link carries the player's level, 2 in this save.
		Assert.Contains("Level: 2", Application.openedURLs.Last());
		Host.Tap("OpenInstagram");
		Assert.StartsWith("instagram://user", Application.openedURLs.Last());
		Host.Tap("RateTheGame", "true");
		Play.Wait(1);
		Assert.StartsWith("bazaar://comment?id=", Application.openedURLs.Last());

		Host.Tap("StartGame");
		Play.Wait(3);
		// Swiping each word of the current level finishes level 2; sharing then goes to level 3
		// and is seen in the device log.
		foreach (string w in Play.Words) Host.Swipe(w);
		Play.Wait(3);
		Host.Tap("NextLevelAndShared");
		Play.Wait(3);
		Assert.Contains(AndroidJavaObject.DeviceLog, l => l.StartsWith("Share (text/plain)") && l.Contains("https://cafebazaar.ir/app/"));
		Assert.Equal(3, Play.GM.levelNumber);
		Play.NoErrors();
	}

	[Theory]
	[InlineData("abc 12", false, "abc 12")]
	[InlineData("", false, "")]
	[InlineData("سلام", true, "\uFEE1\uFEFC\uFEB3")]
	[InlineData("ok ی", true, "\uFBFC ok")]
	[InlineData("\uFEFB", true, "\uFEFB")]
	public void RtlFixShapesAndOrdersPersianAndIsRtlFindsIt(string text, bool rtl, string fixedText)
	{
		// Latin text and the empty string are not RTL and come back unchanged; Persian text is
		// shaped and reordered into the expected escaped strings.
		Assert.Equal(rtl, text.IsRtl());
		Assert.Equal(fixedText, text.RtlFix());
	}

	[Fact]
	public void UploadPostsItsContentInTheBackground()
	{
		Play.Start(save: s => Play.SaveAt(s, 1, 3, 3));
		new upload(Play.Server.BaseUrl + "/records/Purchases/Purchase.php", "id=upload-7&coins=360");
		// The upload runs in the background, so the test polls the server's purchase records for
		// its id before reading the coins field.
		Until(() => Play.Server.Purchases.Any(p => p.Form.GetValueOrDefault("id") == "upload-7"));
		Assert.Equal("360", Play.Server.Purchases.Last(p => p.Form.GetValueOrDefault("id") == "upload-7").Form["coins"]);
	}

	[Fact]
	public void SaveLevelsKeepsTheFurthestLevelAndLeavesTheSaveAloneInTheChallenge()
	{
		Play.Start(save: s => Play.SaveAt(s, 2, 2, 5));
		GameManager gm = Play.GM;
		// Moving back to chapter 1 level 2 with fakeLevel 2 sets curCh/curLv to 1/2 and allLv to
		// 2, while lastCh/lastLv keep the saved 2/2 and lalv keeps 5, the furthest reached.
		gm.chapterNumber = 1; gm.levelNumber = 2; gm.fakeLevel = 2;
		gm.SaveLevels();
		store s1 = gm.LoadJsonLevels();
		Assert.Equal((1, 2, 2, 2, 2, 5), (s1.curCh, s1.curLv, s1.lastCh, s1.lastLv, s1.allLv, s1.lalv));
		// While challengeTimer is on, SaveLevels leaves the save alone, so curCh stays 1 although
		// chapterNumber is 2.
		GameCenter.challengeTimer = true;
		gm.chapterNumber = 2;
		gm.SaveLevels();
		Assert.Equal(1, gm.LoadJsonLevels().curCh);
		GameCenter.challengeTimer = false;
		// With "gjs" deleted, LoadJsonLevels returns a store whose lastCh is 0.
		GameCenter.DeleteKey("gjs");
		Assert.Equal(0, gm.LoadJsonLevels().lastCh);
	}
}
