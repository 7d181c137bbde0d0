/*
 * Drives the daily word challenge end to end through the Play and Host helpers. Each test seeds a
 * save, taps named handlers and swipes words, then checks the scene index, the coins, the stored
 * challenge record (cht_name) and the tag counters (ch_tag). Launch is the shared setup, while
 * Record and Tags read the stored JSON back so the tests can compare it. Two tests call chtime and
 * the half-word helper directly, without playing a level.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ChallengeTests
{
	// A save past 33 levels (the data has 7: chapter 3 level 2 is the last) whose daily bonus is already claimed.
	static void Launch(int coins, bool keepSave = false, string record = null, chtag tags = null)
	{
		Play.Start(keepSave, s => {
			Play.SaveAt(s, 3, 2, 40, coins);
			// The claim time is written in the invariant culture so it parses back the same on any
			// locale, and it lies a day ahead so the claim is not yet due.
			s["dtr"] = DateTime.Now.AddDays(1).ToString(CultureInfo.InvariantCulture);
			if (record != null) s["cht_name"] = record;
			if (tags != null) s["ch_tag"] = JsonUtility.ToJson(tags);
		});
		Play.Wait(1);
	}

	/// <summary>
	/// Reads the private cht_getCurrentLevel value as (chapter, level), the pair the record id and
	/// the challenges table are compared against.
	/// </summary>
	static Vector2 Today() { return Play.Get<Vector2>(Play.GM, "cht_getCurrentLevel"); }
	/// <summary>
	/// Builds the JSON for cht_name so a test can start with a record for a chosen day, holding the
	/// given points and max_points.
	/// </summary>
	static string RecordFor(Vector2 id, int points, int max) { return JsonUtility.ToJson(new chstore { id = id, points = points, max_points = max }); }
	/// <summary>
	/// The default "{ }" turns a missing record into a chstore with all fields at their defaults.
	/// </summary>
	static chstore Record() { return JsonUtility.FromJson<chstore>(GameCenter.LoadGame("cht_name", "{ }")); }
	static chtag Tags() { return JsonUtility.FromJson<chtag>(PlayerPrefs.GetString("ch_tag", "{ }")); }
	static int Scene() { return SceneManager.GetActiveScene().buildIndex; }
	/// <summary>
	/// Orders the characters so two strings with the same letters compare equal whatever their
	/// order.
	/// </summary>
	static string Sorted(string s) { return new string(s.OrderBy(c => c).ToArray()); }
	/// <summary>
	/// Only active circle letters count, and the result is sorted, so the check does not depend on
	/// the shuffle.
	/// </summary>
	static string Circle() { return Sorted(string.Concat(UnityEngine.Object.FindObjectsOfType<CircleWordScript>().Where(c => c.gameObject.activeInHierarchy).Select(c => c.GetWord()))); }
	/// <summary>
	/// Tests whether word can be built from letters, using each letter at most once. Every match is
	/// removed, so "aab" against "abc" finds the first "a", leaves "bc", and then fails on the
	/// second "a".
	/// </summary>
	static bool CanSpell(string word, string letters)
	{
		foreach (char c in word) {
			int i = letters.IndexOf(c);
			if (i < 0) return false;
			letters = letters.Remove(i, 1);
		}
		return true;
	}
	/// <summary>
	/// Expects the timer text as mm:ss; for example "01:27" gives 1 × 60 + 27 = 87 seconds.
	/// </summary>
	static int TimerSeconds()
	{
		string[] p = Play.GM.challengeWordsUI.textUI.text.Split(':');
		return int.Parse(p[0]) * 60 + int.Parse(p[1]);
	}

	[Fact]
	public void DailyChallengeRunsFromTheMenuToTheDaysRecord()
	{
		Launch(100);
		Assert.True(Play.GM.challengeButton.gameObject.activeSelf);
		Host.Tap("Menu_OpenDailyChallenge");
		Assert.True(Play.GM.dailyChallenge_menu.gameObject.activeSelf);
		Host.Tap("Menu_StartDailyChallenge");
		Play.Wait(4);
		GameManager gm = Play.GM;
		// Build index 2 is the level scene and 1 is the menu, as the later asserts show.
		Assert.Equal(2, Scene());
		Assert.True(GameCenter.challengeTimer);
		string main = gm.mainWordText;
		// Until the first time-out, the circle holds the main word without its last letter.
		Assert.Equal(Sorted(main.Substring(0, main.Length - 1)), Circle());

		// The first visit's tutorial holds the timer until it is closed.
		Assert.True(gm.tutorialsPanel[5].activeSelf);
		Assert.Equal("01:30", gm.challengeWordsUI.textUI.text);
		Host.Tap("StartChallengeAfterTutorial");
		Play.Wait(5);
		// Five seconds of waiting take 01:30 down to about 01:25. The upper bound of 88 allows as
		// little as two seconds to have run.
		Assert.InRange(TimerSeconds(), 85, 88);

		int points = 0;
		// Swipes every level word that the shortened circle can spell. Each letter is worth one
		// point, so the expected score is the sum of the word lengths.
		foreach (string w in Play.Words.Where(w => CanSpell(w, Circle()))) {
			Assert.True(Host.Swipe(w));
			points += w.Length;
		}
		Assert.True(points > 0);
		Assert.Equal(points.ToString(), gm.challengeWordsUI.mainTextUI.text);

		// The first half's time-out brings the whole word.
		Play.Wait(90);
		Assert.Equal(Sorted(main), Circle());
		int coins = GameCenter.w_coins;
		// Swipes the first entry of the level's hiddenWord list, which is expected to pay 10 coins
		// during the challenge.
		Assert.True(Host.Swipe(gm.chapterWords.levels[gm.levelNumber - 1].hiddenWord[0]));
		Assert.Equal(coins + 10, GameCenter.w_coins);
		// The words still unfinished are picked by their index into wordCompleted.
		foreach (string w in Play.Words.Where((w, i) => !gm.wordCompleted[i]))
			Assert.True(Host.Swipe(w));
		Play.Wait(2);
		Assert.True(gm.challengeCompletedPanel.gameObject.activeSelf);

		// Once every word has been found, the score and the day's maximum both equal the total
		// letter count.
		int total = Play.Words.Sum(w => w.Length);
		chstore record = Record();
		Assert.Equal(new Vector2(gm.chapterNumber, gm.levelNumber), record.id);
		Assert.Equal(total, record.points);
		Assert.Equal(total, record.max_points);
		Assert.True(record.specials[0]);
		chtag tags = Tags();
		// After the first finished run, the expected counters are id 1, one play today, one win,
		// the full day score and one special.
		Assert.Equal((1, 1, 1, total, 1), (tags.id, tags.re_today, tags.win, tags.day_score, tags.special));

		// Back in the menu the day shows as done, and a replay costs coins.
		Host.Tap("PreviousPage");
		Play.Wait(3);
		Assert.Equal(1, Scene());
		Assert.False(Play.GM.challengeButton.eventShow[0].activeSelf);
		coins = GameCenter.w_coins;
		Host.Tap("Menu_StartDailyChallenge");
		Play.Wait(4);
		Assert.Equal(2, Scene());
		// Replaying a day that is already won costs 30 coins and is counted in re_today_pay.
		Assert.Equal(coins - 30, GameCenter.w_coins);
		Assert.Equal(1, Tags().re_today_pay);
		Play.NoErrors();
	}

	[Fact]
	public void TimeOutLosesTheRunAndAVideoStartsAFreeReplay()
	{
		Launch(0);
		Host.Tap("Menu_StartDailyChallenge");
		Play.Wait(4);
		Host.Tap("StartChallengeAfterTutorial");
		// With no words swiped, 200 seconds outlast the timer and the run is lost.
		Play.Wait(200);
		Assert.True(Play.GM.lastChallengePanelUI.gameObject.activeSelf);
		Assert.False(Play.GM.challengeCompletedPanel.gameObject.activeSelf);
		// A lost run saves 0 points but keeps the day's maximum above zero.
		Assert.Equal(0, Record().points);
		Assert.True(Record().max_points > 0);
		Assert.Equal((1, 1, 0), (Tags().lost, Tags().re_lost, Tags().win));

		Host.Tap("FreeReplayChallenge");
		// The free replay first asks for confirmation, and OnOK accepts it. The replay is counted
		// as a video replay and as a free one, and no coins change hands.
		Host.Tap("MessageScript.OnOK");
		Play.Wait(4);
		Assert.Equal(2, Scene());
		Assert.True(GameCenter.challengeTimer);
		Assert.False(Play.GM.lastChallengePanelUI.gameObject.activeSelf);
		Assert.Equal((2, 1, 1), (Tags().re_today, Tags().re_video, Tags().re_today_free));
		Assert.Equal(0, GameCenter.w_coins);
		Play.NoErrors();
	}

	[Fact]
	public void TodaysLevelFollowsTheDayCount()
	{
		Launch(0);
		Vector2[] days = StartupGame._startupGame.challenges;
		FieldInfo date = typeof(GameManager).GetField("fixed_date", BindingFlags.Instance | BindingFlags.NonPublic);
		foreach (int d in new[] { 0, 1, 6, 7, 9, -1 }) {
			// Setting the private fixed_date to d days ago moves the day count without touching
			// the clock.
			date.SetValue(Play.GM, DateTime.Today.AddDays(-d));
			// The index wraps both ways: with a table of 7, d = 9 gives 2, and d = -1 gives (-1 +
			// 7) % 7 = 6.
			Assert.Equal(days[(d % days.Length + days.Length) % days.Length], Today());
		}
		// A chapter the game does not have wraps to chapter 1.
		days[0] = new Vector2(9, 2);
		date.SetValue(Play.GM, DateTime.Today);
		Assert.Equal(new Vector2(1, 2), Today());
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ANewDayClearsTheRecordAndTodaysCounts(bool newDay)
	{
		Launch(0);
		Vector2 today = Today();
		// On a new day the seeded record gets an id that differs from today's, choosing (1, 2)
		// when today is (1, 1).
		Vector2 id = !newDay ? today : today == new Vector2(1, 1) ? new Vector2(1, 2) : new Vector2(1, 1);
		// Relaunches over the kept save, with a record of 5 of 12 points and nonzero counters for
		// today.
		Launch(0, true, RecordFor(id, 5, 12), new chtag { win = 4, re_today = 3, re_today_pay = 2, re_today_free = 1, re_win = 1, re_lost = 2 });

		chstore record = Record();
		chtag tags = Tags();
		Assert.Equal(today, record.id);
		// A new day resets the record to today with zero points. The lifetime win count stays at 4
		// in both cases.
		Assert.Equal(newDay ? (0, 0) : (5, 12), (record.points, record.max_points));
		Assert.Equal(4, tags.win);
		Assert.Equal(newDay ? (0, 0, 0, 0, 0) : (3, 2, 1, 1, 2), (tags.re_today, tags.re_today_pay, tags.re_today_free, tags.re_win, tags.re_lost));
		Assert.Equal(newDay, Play.GM.challengeButton.eventHidden[0].activeSelf);
		Assert.True(Play.GM.challengeButton.eventShow[0].activeSelf);
	}

	[Theory]
	[InlineData(29, false, 1, 29)]
	[InlineData(30, false, 2, 0)]
	[InlineData(10, true, 2, 10)]
	public void AReplayCostsCoinsUnlessTheServerMakesItFree(int coins, bool free, int scene, int coinsAfter)
	{
		Launch(coins);
		// The first launch only learns today's id. The relaunch stores a full 12-of-12 record for
		// today, so starting the challenge becomes a paid replay: 29 coins are too few for the 30
		// price, 30 coins leave 0, and a server-free replay keeps all 10.
		Launch(coins, true, RecordFor(Today(), 12, 12));
		GameManager.free_replay = free;
		Host.Tap("Menu_StartDailyChallenge");
		Play.Wait(4);
		Assert.Equal(scene, Scene());
		Assert.Equal(coinsAfter, GameCenter.w_coins);
		Assert.Equal(scene == 2, GameCenter.challengeTimer);
		if (scene == 1) Assert.True(Play.GM.gameShopPanel.gameObject.activeSelf);
	}

	[Fact]
	public void ChallengeTimeCountsGameTimeAndStopsWhilePaused()
	{
		Text ui = new GameObject("timer").AddComponent<Text>();
		// The constructor takes a length of 2 seconds and false, which selects game time. Fifteen
		// updates leave 00:01; while paused, 60 more updates change nothing, and after resuming,
		// the time runs out.
		chtime t = new chtime(2, false);
		for (int i = 0; i < 15; i++) t.TextUpdate(ui, false);
		Assert.Equal("00:01", ui.text);
		t.PauseTimer(true);
		for (int i = 0; i < 60; i++) t.TextUpdate(ui, false);
		Assert.Equal("00:01", ui.text);
		Assert.False(t.timeout);
		t.PauseTimer(false);
		for (int i = 0; i < 60; i++) t.TextUpdate(ui, false);
		Assert.Equal("00:00", ui.text);
		Assert.True(t.timeout);

		// 3700 seconds is 1:01:40. One update already counts it down into 01:01:39, and with an
		// hour or more left the text gains an hours field.
		new chtime(3700, false).TextUpdate(ui, false);
		Assert.Equal("01:01:39", ui.text);

		// On the wall clock a pause moves the end on.
		chtime clock = new chtime(100, true);
		// A paused wall-clock timer pushes its end back by the 1.1 seconds it was paused, so 100
		// seconds still reads 01:39 or 01:40.
		clock.PauseTimer(true);
		System.Threading.Thread.Sleep(1100);
		clock.PauseTimer(false);
		clock.TextUpdate(ui, false);
		Assert.Contains(ui.text, new[] { "01:39", "01:40" });
	}

	[Fact]
	public void TheFirstHalfShowsTheWordLessItsLastLetter()
	{
		// Creates a GameManager without running its constructor or field initializers, so the
		// private helper can be called with no scene loaded.
		GameManager gm = (GameManager)RuntimeHelpers.GetUninitializedObject(typeof(GameManager));
		// The asserted cases are these: with 2, the four-letter word loses one letter; with 0 or
		// 1, the six-letter word loses two; with 3 or 7, the word comes back whole.
		Assert.Equal("بها", Play.Call(gm, "GetchallengeTimerWords", "بهار", 2));
		Assert.Equal("بهار", Play.Call(gm, "GetchallengeTimerWords", "بهار", 3));
		Assert.Equal("abcd", Play.Call(gm, "GetchallengeTimerWords", "abcdef", 1));
		Assert.Equal("abcd", Play.Call(gm, "GetchallengeTimerWords", "abcdef", 0));
		Assert.Equal("abcdef", Play.Call(gm, "GetchallengeTimerWords", "abcdef", 7));
	}
}
