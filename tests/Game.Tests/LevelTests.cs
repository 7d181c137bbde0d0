/*
 * Plays ordinary levels through the Play and Host helpers and checks word rows, coins, messages
 * and the saved keys gjs (level progress), hwc (bonus bar), stRand (letter order), rateOk and
 * share_lv. Most tests seed a save, swipe or tap, and then call Play.Restart to show that the
 * state survives a relaunch. The theories call GameManager's reward, hint-price and row-layout
 * rules directly, without playing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelTests
{
	/// <summary>
	/// Text of the notice shown when a swiped word is refused.
	/// </summary>
	static string Alarm => Play.GM.alreadyWordAlarm.textUI.text;
	static WordLineScript[] Lines => Play.Get<WordLineScript[]>(Play.GM, "allWordLines");
	/// <summary>
	/// Unlike the sorted helper in ChallengeTests, this keeps the circle's current order, so it
	/// reveals a shuffle.
	/// </summary>
	static string Circle => string.Concat(Play.Get<CircleWordScript[]>(Play.GM, "circleWords").Select(c => c.GetWord()));
	/// <summary>
	/// The field a holds the number of bonus words found so far, and a missing hwc reads as zero.
	/// </summary>
	static beltanix.Vector2 Bar => JsonUtility.FromJson<beltanix.Vector2>(GameCenter.LoadGame("hwc", "{}"));

	[Fact]
	public void FirstLaunchOpensTheLevelAndAWordFillsItsRow()
	{
		Play.Start();
		Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
		Assert.Equal("بهار", Circle);
		string word = Play.Words[1];
		Assert.True(Host.Swipe(word));
		Assert.True(Play.GM.wordCompleted[1]);
		Assert.True(Lines[1].displayWordsCompleted);
		// A new word gives 5 coins. The same word again gives none and shows the already-entered
		// notice instead.
		Assert.Equal(5, GameCenter.w_coins);
		Host.Swipe(word);
		Assert.Equal("این کلمه یکبار وارد شده!", Alarm);
		Assert.Equal(5, GameCenter.w_coins);
		// A string that is not a level word plays the failure clip on one of the auto-select
		// sources.
		Host.Swipe("هرا");
		Assert.Contains(Play.GM.autoSelectSource, a => a.clip == Play.GM.faliedSelectAudio);

		Play.Restart();
		Assert.True(Play.GM.wordCompleted[1]);
		Assert.True(Lines[1].displayWordsCompleted);
		foreach (string w in Play.Words.Where((w, i) => i != 1)) Host.Swipe(w);
		Play.Wait(4);
		Assert.True(Play.GM.completedPanel.activeSelf);
		// Finishing the level adds 5 more coins and moves the saved current level to 2.
		Assert.Equal(10, GameCenter.w_coins);
		Assert.Equal(2, JsonUtility.FromJson<store>(GameCenter.LoadGame("gjs", "")).curLv);
		Play.NoErrors();
	}

	[Fact]
	public void TooShortWordGetsItsMessage()
	{
		Play.Start(false, s => Play.SaveAt(s, 1, 3, 3));
		Host.Tap("StartGame");
		Play.Wait(3);
		Host.Swipe("سر");
		Assert.Equal("باید بین 3 تا 5 حرف وارد کنید!", Alarm);
		Play.NoErrors();
	}

	[Fact]
	public void ChapterEndGivesAChestAsksForARatingAndOpensTheNextChapter()
	{
		// Finishing this level ends chapter 2, so the rating panel appears before any completed
		// panel. Answering "true" stores rateOk as 1 and then shows the chapter panel.
		Play.Start(false, s => Play.SaveAt(s, 2, 2, 5, 100));
		Host.Tap("StartGame");
		Play.Wait(3);
		foreach (string w in Play.Words) Host.Swipe(w);
		Play.Wait(3);
		Assert.True(Play.GM.gameRatePanel.activeSelf);
		Assert.False(Play.GM.completedPanel.activeSelf);
		Host.Tap("RateTheGame", "true");
		Play.Wait(2);
		Assert.Equal(1, PlayerPrefs.GetInt("rateOk"));
		Assert.True(Play.GM.chapterCompletedPanel.activeSelf);
		int coins = GameCenter.w_coins;
		Host.Tap("OpenRandomChest", "chapterCompletedReward");
		Play.Wait(4);
		// The reward label shows exactly the coins gained from the chest.
		Assert.Equal("+" + (GameCenter.w_coins - coins), Play.GM.chapterCompletedReward.text);
		Assert.True(GameCenter.w_coins > coins);
		Host.Tap("NextMainLevels");
		Play.Wait(3);
		Assert.Equal(3, Play.GM.chapterNumber);
		Assert.Equal(1, Play.GM.levelNumber);
		Play.NoErrors();
	}

	[Fact]
	public void HintRevealsTheNextLetterForItsPriceOrOpensTheShop()
	{
		Play.Start();
		// With no coins, a hint at its full price of 120 opens the shop and reveals nothing.
		Assert.Equal(120, GameManager.hintCoins);
		Host.Tap("DisplayAWord");
		Assert.True(Play.GM.gameShopPanel.gameObject.activeSelf);
		Assert.False(Lines[0].totalWords[0].displayWord);

		// The server's config (read in the menu) runs a 50% hint offer.
		Play.Start(false, s => Play.SaveAt(s, 1, 2, 2, 300));
		Host.Tap("StartGame");
		Play.Wait(3);
		// The offer halves the price to 60, so two hints take 300 down to 180.
		Assert.Equal(60, GameManager.hintCoins);
		Host.Tap("DisplayAWord");
		Host.Tap("DisplayAWord");
		Assert.Equal(180, GameCenter.w_coins);
		Play.Restart();
		Host.Tap("StartGame");
		Play.Wait(3);
		// The two hints revealed the first letter of rows 0 and 1, not the second letter of row 0,
		// and a revealed letter alone does not complete a word.
		Assert.True(Lines[0].totalWords[0].displayWord);
		Assert.True(Lines[1].totalWords[0].displayWord);
		Assert.False(Lines[0].totalWords[1].displayWord);
		Assert.False(Play.GM.wordCompleted[0]);
		Play.NoErrors();
	}

	[Fact]
	public void ShuffleRearrangesTheLettersAndKeepsTheOrderForTheLevel()
	{
		Play.Start();
		// A shuffle can give back the same order, so the loop taps up to 20 times and then stops.
		for (int i = 0; i < 20 && Play.GM.mainWordText == "بهار"; i++) {
			Host.Tap("RefreshCircleWords");
			Play.Wait(1);
		}
		string shuffled = Play.GM.mainWordText;
		Assert.NotEqual("بهار", shuffled);
		Assert.Equal(shuffled, Circle);
		Assert.Equal(shuffled, PlayerPrefs.GetString("stRand"));
		Play.Restart();
		Assert.Equal(shuffled, Circle);
		Assert.True(Host.Swipe(Play.Words[3]));
		Assert.True(Play.GM.wordCompleted[3]);
		Play.NoErrors();
	}

	[Fact]
	public void BonusWordsFillTheBarOnceAndAFullBarGivesAReward()
	{
		Play.Start();
		Host.Swipe("ابر");
		// One bonus word moves the bar to 1 of 5.
		Assert.Equal(1, Bar.a);
		Assert.Equal("1/5", Play.GM.hiddenWordsUI.textUI.text);
		Play.Restart();
		Host.Swipe("ابر");
		Assert.Equal("این کلمه قبلا پیدا شده!", Alarm);
		Assert.Equal(1, Bar.a);
		foreach (string w in new[] { "بره", "رها", "ربا", "ره" }) Host.Swipe(w);
		Assert.Equal(5, Bar.a);
		Assert.True(Play.GM.hiddenWordsUI.buttonItem.gameObject.activeSelf);
		// Collecting without sharing pays the level-1 reward of 10. The star line adds 5, giving
		// 15, and the bar restarts at 0.
		Host.Tap("CollectReward", "false");
		Host.Swipe("بار"); // a star line's 5 coins come while the reward's coins still fly
		Play.Wait(4);
		Assert.Equal(15, GameCenter.w_coins);
		Assert.StartsWith("0/", Play.GM.hiddenWordsUI.textUI.text);
		Assert.False(Play.GM.hiddenWordsUI.buttonItem.gameObject.activeSelf);

		// After sharing the reward is 45% bigger, at least 7 more.
		Play.Start(false, s => s["hwc"] = "{\"a\":4,\"b\":1,\"c\":4}");
		Host.Swipe("ابر");
		Play.Restart();
		Assert.True(Play.GM.hiddenWordsUI.buttonItem.gameObject.activeSelf);
		Host.Tap("CollectReward", "true");
		Play.Wait(5);
		Assert.Equal(17, GameCenter.w_coins);
		Assert.Equal(1, PlayerPrefs.GetInt("share_lv"));
		Play.NoErrors();
	}

	/// <summary>
	/// Swipes every level word, then waits for the end panels to appear.
	/// </summary>
	static void Finish()
	{
		foreach (string w in Play.Words) Host.Swipe(w);
		Play.Wait(4);
	}

	[Fact]
	public void ReplayGivesNoCoinsAndTheLastLevelLeadsToTheEndMessage()
	{
		Play.Start(false, s => {
			Play.SaveAt(s, 1, 3, 3);
			// Replays chapter 1, level 1 while progress stands at level 3. This pays no coins and
			// moves the current level to 2, but the last level stays at 3.
			s["gjs"] = JsonUtility.ToJson(new store { curCh = 1, curLv = 1, lastCh = 1, lastLv = 3, allLv = 1, lalv = 3 });
		});
		Host.Tap("StartGame");
		Play.Wait(3);
		Finish();
		Assert.True(Play.GM.completedPanel.activeSelf);
		Assert.Equal(0, GameCenter.w_coins);
		store saved = JsonUtility.FromJson<store>(GameCenter.LoadGame("gjs", ""));
		Assert.Equal((2, 3), (saved.curLv, saved.lastLv));

		// A player who rated and took today's bonus.
		Play.Start(false, s => {
			// A save at the last level of the data, with the rating done and the bonus not yet
			// due, so neither panel gets in the way of the end message.
			Play.SaveAt(s, 3, 2, 7);
			s["rateOk"] = 1;
			s["dtr"] = System.DateTime.Now.AddDays(1).ToString(System.Globalization.CultureInfo.InvariantCulture);
		});
		Host.Tap("StartGame");
		Play.Wait(3);
		Finish();
		Assert.True(Play.GM.chapterCompletedPanel.activeSelf);
		Host.Tap("NextMainLevels");
		Play.Wait(4);
		Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
		Assert.StartsWith("تبریک!", Play.Message);
		Play.NoErrors();
	}

	[Fact]
	public void HintsRevealEveryLetterThenCostNothing()
	{
		Play.Start(false, s => s["w_coins"] = 2000);
		int letters = Play.Words.Sum(w => w.Length);
		// Each letter costs one hint at 120 coins. Once all letters are shown, a further hint
		// costs nothing and sets the failure clip on the coin display.
		for (int i = 0; i < letters; i++) Host.Tap("DisplayAWord");
		Assert.All(Lines, l => Assert.True(l.displayWordsCompleted));
		Assert.Equal(2000 - letters * 120, GameCenter.w_coins);
		Host.Tap("DisplayAWord");
		Assert.Equal(2000 - letters * 120, GameCenter.w_coins);
		Assert.Equal(Play.GM.faliedSelectAudio, Play.GM.coinsNumberText.GetComponent<AudioSource>().clip);
		Play.NoErrors();
	}

	[Theory]
	[InlineData(0, false, 120)]
	[InlineData(25, false, 90)]
	[InlineData(25, true, 120)]
	public void HintPriceDuringAnOffer(int discount, bool ended, int price)
	{
		// offer_store is static, so it is reset to null afterwards. A 25% offer takes 30 off 120,
		// giving 90, while an ended offer keeps the full price.
		GameManager.offer_store = discount == 0 ? null : new storeT { count = discount, endTime = ended };
		Assert.Equal(price, GameManager.hintCoins);
		GameManager.offer_store = null;
	}

	[Theory]
	[InlineData(1, 10, 7)]
	[InlineData(2, 20, 9)]
	[InlineData(3, 25, 11)]
	[InlineData(5, 35, 15)]
	public void BonusRewardByBarLevelAndAfterSharing(int level, int reward, int shareBonus)
	{
		Play.Start();
		Assert.Equal(reward, Play.GM.GetCollectReward(level));
		Assert.Equal(shareBonus, Play.GM.GetShareCollectReward(reward));
	}

	[Theory]
	[InlineData(4, 4, 60, 0)]
	[InlineData(4, 8, 40, 0)]
	[InlineData(5, 4, 35, 2)]
	[InlineData(8, 7, 25, 1)]
	[InlineData(14, 3, 20, 0)]
	public void RowsAreSizedByLineCountAndLongestWord(int lines, int longest, int cell, int columns)
	{
		Play.Start();
		Play.Call(Play.GM, "SetupRows", lines, longest);
		Assert.Equal(cell, Play.GM.mainRowLine.GetComponent<GridLayoutGroup>().cellSize.x);
		GridLayoutGroup panel = Play.GM.mainAnswerPanel.GetComponent<GridLayoutGroup>();
		Assert.Equal(columns, panel.constraint == GridLayoutGroup.Constraint.FixedColumnCount ? panel.constraintCount : 0);
	}
}
