/*
 * Covers the menu and what the save and platform helpers record around it: first launch, sound
 * settings, the daily bonus and its notification, the update reward and prompt, the chapter list,
 * timed game sounds and the random coin roll. Each test seeds PlayerPrefs through Play.Start's
 * callback, using SaveAt plus raw keys such as dtr, inDate and pdfrSu. It then checks GameManager
 * fields, the scene index, coins, LocalNotification's log and pending list, or
 * Application.openedURLs.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
	static int Scene => SceneManager.GetActiveScene().buildIndex;
	/// <summary>
	/// Gives a time h hours from now as an invariant-culture string, with negative values lying in
	/// the past.
	/// </summary>
	static string Hours(double h) => DateTime.Now.AddHours(h).ToString(CultureInfo.InvariantCulture);

	[Fact]
	public void FirstLaunchOpensTheLevelAndAfterItTheMenu()
	{
		Play.Start(false, s => Screen.SetResolution(1080, 2400, true));
		Assert.Equal(2, Scene);
		// The asserted size keeps roughly the requested width-to-height ratio of 0.45, since 1080
		// / 2400 = 0.45 and 568 / 1263 ≈ 0.4497.
		Assert.Equal((568, 1263), (Screen.width, Screen.height));
		Assert.Equal("notification 2 cancelled", LocalNotification.Log[0]);
		// Notification 2 is cancelled and then set again for 518,400,000 ms, which is 6 days of
		// 86,400,000 ms.
		Assert.Equal((2, 518400000L), (LocalNotification.Pending.Single().id, LocalNotification.Pending.Single().delayMs));
		foreach (string w in Play.Words) Assert.True(Host.Swipe(w));
		Play.Wait(3);
		// Finishing the first level stores tut as 1, so the next launch opens the menu, scene 1.
		Assert.Equal(1, PlayerPrefs.GetInt("tut", 0));
		Play.Restart();
		Assert.Equal(1, Scene);
		Play.NoErrors();
	}

	[Fact]
	public void MenuShowsCoinsAndVersionAndKeepsTheSoundSettings()
	{
		Play.Start(false, s => Play.SaveAt(s, 2, 1, 4, 250));
		GameManager gm = Play.GM;
		Assert.Equal("250", gm.coinsNumberText.text);
		Assert.Equal("Version 1.0\n" + Resources.Load<TextAsset>("MonthDate").text, gm.lastVersionText.text);
		AudioSource music = GameObject.Find("__MusicManager").GetComponent<AudioSource>();
		Assert.True(music.isPlaying);
		// The second argument names the toggle to flip. Turning sound and music off stops the
		// music and pauses the AudioListener.
		Host.Tap("SoundSettings", "soundSetting");
		Host.Tap("MusicSettings", "musicSetting");
		Assert.False(music.isPlaying);
		Assert.True(AudioListener.pause);

		Play.Restart();
		gm = Play.GM;
		music = GameObject.Find("__MusicManager").GetComponent<AudioSource>();
		// After a relaunch, both settings are still off and the music stays silent.
		Assert.False(gm.soundSetting.isOn || gm.musicSetting.isOn || GameCenter.Audio.gameAudio || music.isPlaying);
		Host.Tap("MusicSettings", "musicSetting");
		Play.Wait(0.5f);
		Assert.True(music.isPlaying);
		Host.Tap("StartGame");
		Play.Wait(2);
		// Moving into the level leaves exactly one music manager, with no duplicate.
		Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioScript>(), a => a.name == "__MusicManager");
		Play.NoErrors();
	}

	[Fact]
	public void DailyBonusGivesCoinsAndSetsTheNextClaimADayLater()
	{
		Play.Start(false, s => { Play.SaveAt(s, 3, 1, 6, 100); s["dtr"] = Hours(-1); });
		GameManager gm = Play.GM;
		Assert.True(gm.dailyBonusPanel.gameObject.activeSelf);
		gm.DailyBonusUpdate(gm.dailyBonusPanel.eventShow[2]);
		Play.Wait(6);
		// Starting from 100 coins, the bonus falls within the random band of 10 to 104, so the
		// total lands between 110 and 204.
		Assert.InRange(GameCenter.w_coins, 110, 204);
		// The next claim lies 24 hours after the claim was made, which is at most 24 hours from
		// now. The 23.9-hour floor allows for the wait in between.
		Assert.InRange(DateTime.Parse(PlayerPrefs.GetString("dtr", ""), CultureInfo.InvariantCulture), DateTime.Now.AddHours(23.9), DateTime.Now.AddHours(24));
		// Notification 1 fires in 86,400,000 ms, which is 24 hours.
		Assert.Equal(86400000L, LocalNotification.Pending.Single(n => n.id == 1).delayMs);
		Play.Restart();
		Assert.False(Play.GM.dailyBonusPanel.gameObject.activeSelf);
		Play.NoErrors();
	}

	[Theory]
	[InlineData(3, 6, -1.0, true)]
	[InlineData(3, 6, 1.0, false)]  // not yet due
	[InlineData(3, 6, 0.0, true)]   // never claimed: no time saved yet
	[InlineData(2, 4, -1.0, false)] // early player
	public void DailyBonusOpensOnlyWhenDue(int chapter, int allLevel, double hours, bool opens)
	{
		// A value of 0 leaves dtr unset, as on a save that has never claimed the bonus.
		Play.Start(false, s => { Play.SaveAt(s, chapter, 1, allLevel); if (hours != 0) s["dtr"] = Hours(hours); });
		Assert.Equal(opens, Play.GM.dailyBonusPanel.gameObject.activeSelf);
	}

	[Fact]
	public void FastNewChanceGivesCoinsWithoutMovingTheNextClaim()
	{
		string due = Hours(5);
		Play.Start(false, s => { Play.SaveAt(s, 3, 1, 6, 0); s["dtr"] = due; });
		Host.Tap("FastNewChance");
		Assert.True(Play.GM.dailyBonusPanel.gameObject.activeSelf);
		Play.GM.DailyBonusUpdate(Play.GM.dailyBonusPanel.eventShow[2]);
		Play.Wait(6);
		Assert.InRange(GameCenter.w_coins, 10, 104);
		Assert.Equal(due, PlayerPrefs.GetString("dtr", ""));
		// The early claim pays from the same band of 10 to 104 but leaves dtr as it was and
		// schedules no notification 1.
		Assert.DoesNotContain(LocalNotification.Pending, n => n.id == 1);
	}

	[Fact]
	public void UpdateRewardIsGivenOnceAfterAnUpdate()
	{
		Play.Start(false, s => { Play.SaveAt(s, 2, 1, 4, 0); s["inDate"] = Hours(-100); s["pdfrSu"] = "u0.9"; });
		// Seeded with inDate 100 hours back and pdfrSu as shown, the first launch pays 40 coins,
		// and the relaunch pays nothing more.
		Assert.Equal(40, GameCenter.w_coins);
		Play.Restart();
		Assert.Equal(40, GameCenter.w_coins);
	}

	[Fact]
	public void ChapterListShowsProgressAndStartsAChosenLevel()
	{
		Play.Start(false, s => Play.SaveAt(s, 2, 1, 4));
		Host.Tap("StartGame");
		Play.Wait(2);
		Host.Tap("GoToChapterMenu");
		Play.Wait(3);
		chpN cm = Play.GM.chapterManager;
		Assert.True(cm.chapterRoot.activeSelf);
		// Where(c => c) keeps only the chapter entries that exist.
		ItemScript[] ch = cm.chapters.Where(c => c).ToArray();
		Assert.Equal(new[] { "فصل 1 - تا مرحله 3", "فصل 2 - تا مرحله 5", "فصل 3" }, ch.Select(c => c.textUI.text));
		Assert.Equal(new[] { true, true, false }, ch.Select(c => c.buttonItem.interactable));
		Assert.Equal(new[] { cm.flagOn, cm.flagOff, cm.flagOff }, ch.Select(c => c.orginalUI.sprite));
		// The locked chapter shows "-/-" in place of a count.
		Assert.Equal(new[] { "1/2", "-/-" }, ch.Skip(1).Select(c => c.mainTextUI.text));

		Host.Tap("OpenChapter", "Chapter_2");
		Assert.Equal(new[] { cm.start, cm.startOff }, cm.levels.Where(l => l && l.gameObject.activeSelf).Select(l => l.progressUI.sprite));
		Assert.False(GameObject.Find("Level_5").GetComponent<ItemScript>().buttonItem.interactable);
		Host.Tap("OpenChapter", "Chapter_1");
		Assert.All(cm.levels.Where(l => l && l.gameObject.activeSelf), l => Assert.Equal(cm.restart, l.progressUI.sprite));
		Host.Tap("StartNewLevel", "Level_2");
		Play.Wait(2);
		Assert.Equal((2, 1, 2), (Scene, Play.GM.chapterNumber, Play.GM.levelNumber));
		store s2 = JsonUtility.FromJson<store>(PlayerPrefs.GetString("gjs", ""));
		// Choosing an earlier level leaves the saved furthest progress at chapter 2, level 1, with
		// 4 levels played.
		Assert.Equal((2, 1, 4), (s2.lastCh, s2.lastLv, s2.lalv));
		Play.NoErrors();
	}

	[Fact]
	public void StartGameAfterTheLastChapterOpensTheChapterList()
	{
		Play.Start(false, s => Play.SaveAt(s, 4, 1, 8));
		// With the save at chapter 4, beyond maxChapters, Start opens the chapter list in the
		// menu, and every listed chapter shows the done flag.
		Play.GM.chapterManager.maxChapters = 2; // the chapter data lists 3
		Host.Tap("StartGame");
		Play.Wait(2);
		Assert.Equal(1, Scene);
		Assert.True(Play.GM.chapterManager.chapterRoot.activeSelf);
		Assert.Equal(3, Play.GM.chapterManager.chapters.Length);
		Assert.All(Play.GM.chapterManager.chapters, c => Assert.Equal(Play.GM.chapterManager.flagOn, c.orginalUI.sprite));
	}

	[Theory]
	[InlineData("1.0", -1)] // no update: straight into the level
	[InlineData("0.9", 1)]  // update: the store opens, the next tap plays
	[InlineData("0.9", 0)]  // update declined: into the level
	public void StartGameOpensTheNextLevelAfterAnyUpdatePrompt(string version, int reply)
	{
		// The variable is cleared in finally so that later tests in the same process do not
		// inherit the version.
		Environment.SetEnvironmentVariable("UNITY_APP_VERSION", version);
		try {
			Play.Start(false, s => Play.SaveAt(s, 2, 1, 4));
			Host.Tap("StartGame");
			if (reply >= 0) {
				Assert.Equal(version != "1.0", Play.GM.newUpdateButton.activeSelf);
				Assert.StartsWith("بروز رسانی جدید!", Play.Message);
				Host.Tap(reply > 0 ? "MessageScript.OnOK" : "MessageScript.OnCancel");
				Play.Wait(2);
			}
			if (reply > 0) {
				// Accepting the update opens the store page for the package and stays in the menu,
				// so a second Start is needed to play.
				Assert.Equal((1, "bazaar://details?id=" + RateGame.AndroidClass.appPackageName), (Scene, Application.openedURLs.Last()));
				Host.Tap("StartGame");
			}
			Play.Wait(2);
			Assert.Equal((2, 2, 1), (Scene, Play.GM.chapterNumber, Play.GM.levelNumber));
			Play.NoErrors();
		} finally {
			Environment.SetEnvironmentVariable("UNITY_APP_VERSION", null);
		}
	}

	[Fact]
	public void GameSoundPlaysAfterItsTimerAndStaysPausedWhileSoundIsOff()
	{
		Play.Start(false, s => Play.SaveAt(s, 2, 1, 4));
		// The object stays inactive until the clip and the 1-second startTimer are set, so the
		// script finds them when it is enabled.
		AudioSource Sound()
		{
			GameObject go = new GameObject("fx");
			go.SetActive(false);
			AudioSource src = go.AddComponent<AudioSource>();
			AudioScript a = go.AddComponent<AudioScript>();
			a.audioClip = new AudioClip("fx", 5f);
			a.startTimer = 1f;
			go.SetActive(true);
			return src;
		}
		Time.timeScale = 0.5f;
		AudioSource fx = Sound();
		// At a time scale of 0.5, the 1.5 seconds of waiting are 0.75 seconds of game time, short
		// of the 1-second timer. After the next wait, 1.25 seconds have passed and the sound
		// plays, with a pitch that matches the time scale.
		Play.Wait(1.5f); // 0.75 s of game time
		Assert.False(fx.isPlaying);
		Play.Wait(1f);
		Assert.True(fx.isPlaying);
		Assert.Equal((0.65f, 0.5f), (fx.volume, fx.pitch));
		// The time scale is global, so it goes back to 1 before the part that turns sound off.
		Time.timeScale = 1f;
		Host.Tap("SoundSettings", "soundSetting");
		fx = Sound();
		Play.Wait(1.5f);
		Assert.False(fx.isPlaying);
		Play.NoErrors();
	}

	[Fact]
	public void RandomCoinsKeepToTheirBands()
	{
		Play.Start(false, s => Play.SaveAt(s, 2, 1, 4));
		// A fixed seed makes the 20,000 rolls repeatable. They must span exactly 10 to 104.
		UnityEngine.Random.InitState(7);
		int[] coins = Enumerable.Range(0, 20000).Select(i => Play.GM.addRandomCoins()).ToArray();
		Assert.Equal((10, 104), (coins.Min(), coins.Max()));
		Assert.InRange(coins.Count(c => c < 15) / 20000.0, 0.27, 0.32);   // rolls 1-29 keep the base
		Assert.InRange(coins.Count(c => c >= 55) / 20000.0, 0.015, 0.03); // rolls 70-71 only
	}

	[Theory]
	[InlineData("2024-01-01 00:00:00", true)]
	[InlineData("2099-12-31 23:59:59", false)]
	public void CompareDateTellsWhetherADateHasPassed(string date, bool passed)
	{
		Play.Start(false, s => Play.SaveAt(s, 2, 1, 4));
		// A date in the past gives true; one that has not yet come gives false.
		Assert.Equal(passed, MobileAds.mobile_ads.GetCompareDate(date));
	}
}
