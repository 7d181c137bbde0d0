using System.Collections;
using UnityEngine;

public partial class GameManager : MonoBehaviour {
	/*Daily Challenge*/
	// Kept across scene loads: 0/-1 nothing pending, 1 left the game for the tutorial, 2 intro,
	// 3 menu tutorial, 5 start with the challenge tutorial (timer held until it is closed).
	public static int cht_tutorial_step;

	/// <summary>
	/// Today's challenge level (chapter, level): the day count since fixed_date (2019-03-11 when
	/// unset) modulo the challenge days picks an entry of StartupGame.challenges. A chapter that
	/// does not exist wraps to chapter 1.
	/// </summary>
	Vector2 cht_getCurrentLevel {
		get {
			System.DateTime epoch = fixed_date;
			if (epoch == default(System.DateTime)) {
				epoch = new System.DateTime(2019, 3, 11);
			}
			int day = (System.DateTime.Now.Date - epoch.Date).Days;
			int challengeDays = max_challenge_days > 0 ? max_challenge_days : 270;
			int idx = ((day % challengeDays) + challengeDays) % challengeDays;

			Vector2 lv = new Vector2(1, 1);
			if (StartupGame._startupGame && StartupGame._startupGame.challenges != null && StartupGame._startupGame.challenges.Length > 0) {
				lv = StartupGame._startupGame.challenges[idx % StartupGame._startupGame.challenges.Length];
			}

			int chapter = Mathf.Max(1, (int)lv.x);
			int level = Mathf.Max(1, (int)lv.y);
			if (!GetChapterExist(chapter)) {
				chapter = 1;
			}
			return new Vector2(chapter, level);
		}
	}

	/// <summary>
	/// Opens the menu's challenge window: today's score, and a start button before the first
	/// run (eventShow[0]) or the replay buttons after it (eventShow[1]: coins or video).
	/// </summary>
	public void Menu_OpenDailyChallenge() {
		if (!mainMenu || cht_store == null) {
			return;
		}
		if (dailyChallenge_menu == null) {
			pauseToOpenNewWindows = false;
			return;
		}

		pauseToOpenNewWindows = true;
		openHiddenBookPanel = true;
		PlaySounds(GetComponent<AudioSource>(), openBookAudio);

		bool firstRun = cht_store.mst.max_points <= 0;
		if (firstRun) {
			dailyChallenge_menu.SetText("چالش امروز را شروع کن!");
		} else {
			dailyChallenge_menu.SetText("امتیاز امروز: " + cht_store.mst.points + " از " + cht_store.mst.max_points);
		}

		if (free_replay) {
			dailyChallenge_menu.SetMainText("تکرار رایگان");
		} else {
			dailyChallenge_menu.SetMainText("تکرار با " + replay_challenge_coins + " سکه");
		}

		dailyChallenge_menu.eventShow[0].SetActive(firstRun);
		dailyChallenge_menu.eventShow[1].SetActive(!firstRun);
		dailyChallenge_menu.gameObject.SetActive(true);
	}

	/// <summary>
	/// Starts today's challenge. The first run is free; a replay costs replay_challenge_coins
	/// unless free_replay is on, and without enough coins the shop opens.
	/// </summary>
	public void Menu_StartDailyChallenge() {
		if (nextLevelStart || cht_store == null || cht_store.getChapter < 1) {
			return;
		}

		bool firstRun = cht_store.mst.max_points <= 0;
		if (!firstRun) {
			if (free_replay) {
				GameCenter.new_chtag.re_today_free++;
			} else {
				if (GameCenter.w_coins < replay_challenge_coins) {
					PlaySounds(GetComponent<AudioSource>(), closeButtonSelectAudio);
					OpenShop();
					return;
				}

				GameCenter.w_coins = GameCenter.w_coins - replay_challenge_coins;
				CoinsUpdate();
				PlaySounds(GetComponent<AudioSource>(), reduceCoinsAudio);

				GameCenter.new_chtag.re_coins++;
				GameCenter.new_chtag.re_today_pay++;
				send_challenge_detail("repray_coins");
			}
		}

		StartChallengeFast();
	}

	/// <summary>
	/// Starts a run without a cost check (the video replay paid already): from the menu it opens
	/// the game scene, from the game scene it reloads it.
	/// </summary>
	public void StartChallengeFast() {
		if (cht_store == null || cht_store.getChapter < 1) {
			LoadingPanel(false);
			return;
		}

		GameCenter.challengeTimer = true;

		if (GameCenter.new_chtag.re_today <= 0) {
			GameCenter.new_chtag.id++;
		}
		GameCenter.new_chtag.re_today++;
		SaveChallengeTags();

		StartCoroutine(NextPage(mainMenu));
	}

	public void send_challenge_detail(string detail) {
		GameCenter.OnSendAnalyticsEvent("Challenge", detail, null, -1);
	}

	/// <summary>
	/// Shows the help panel at the start of a run and marks the special words found earlier
	/// today, so each counts once a day.
	/// </summary>
	void SetupHelpChallenge() {
		mainAnswerChallengeHelpPanel.gameObject.SetActive(true);
		mainAnswerChallengeHelpPanel.eventHidden[0].SetActive(true);

		if (cht_store == null || cht_store.mst.specials == null) {
			return;
		}
		int count = Mathf.Min(hiddenWordCompleted.Length, cht_store.mst.specials.Length);
		for (int i = 0; i < count; i++) {
			hiddenWordCompleted[i] = cht_store.mst.specials[i];
		}
	}

	/// <summary>
	/// Resets the run and sets today's target (all the level's letters). Called before the
	/// timer is made, so it does not touch chal_time.
	/// </summary>
	void Cht_SetupChallengeTime() {
		finishOneStepChallenge = false;
		finishAllStepChallenge = false;
		challengeForceRoundFinished = false;
		currentChallengeValue = 0;

		maxFindPoints = 0;
		for (int i = 0; i < chapterWords.levels[levelNumber - 1].words.Length; i++) {
			maxFindPoints += LinePoints(i);
		}
		maxFindPoints_Orginal = maxFindPoints;
		maxChallengeValue = maxFindPoints;

		// A target above 0 marks today's challenge as played (the menu reads it).
		if (cht_store.mst.max_points != maxFindPoints) {
			cht_store.mst.max_points = maxFindPoints;
			SaveChallengeData();
		}

		ChallengePointsUpdate();
		lastChallengePanelUI.gameObject.SetActive(false);
		challengeCompletedPanel.gameObject.SetActive(false);
	}

	// A word scores its letter count.
	int LinePoints(int i) {
		return chapterWords.levels[levelNumber - 1].words[i].Length;
	}

	void ChallengePointsUpdate() {
		challengeWordsUI.SetMainText(currentChallengeValue.ToString());
		if (challengeWordsUI.progressUI) {
			challengeWordsUI.progressUI.fillAmount = maxFindPoints > 0 ? (float)currentChallengeValue / maxFindPoints : 0;
		}
	}

	void ChallengeSound(AudioClip clip) {
		AudioSource source = GetAudioSource();
		if (source == null) {
			source = GetComponent<AudioSource>();
		}
		if (source != null) {
			PlaySounds(source, clip);
		}
	}

	/// <summary>
	/// A found word (typed, or completed by a hint) adds its points; today's best is saved at
	/// once. The last word ends the run.
	/// </summary>
	void AddPoints(int i) {
		if (!GameCenter.challengeTimer || finishAllStepChallenge) {
			return;
		}
		if (i < 0 || i >= wordCompleted.Length) {
			return;
		}

		currentChallengeValue += LinePoints(i);
		if (currentChallengeValue > cht_store.mst.points) {
			cht_store.mst.points = currentChallengeValue;
			SaveChallengeData();
		}

		ChallengePointsUpdate();
		ChallengeSound(addPointChallenge);

		if (wordCounterCompleted >= wordCompleted.Length) {
			challengeForceRoundFinished = true;
			if (chal_time != null) {
				chal_time.PauseTimer(true);
			}
			StartCoroutine(Cht_Timeout());
		}
	}

	/// <summary>
	/// A special word is flagged for today and pays a few coins.
	/// </summary>
	IEnumerator SpecialWordUpdate(int index) {
		collectSpecialWordNumber = index;

		bool[] specials = cht_store.mst.specials;
		if (specials != null && index >= 0 && index < specials.Length) {
			specials[index] = true;
			SaveChallengeData();
		}

		int rewardCoins = 10;
		GameCenter.new_chtag.special++;
		GameCenter.new_chtag.reward += rewardCoins;
		SaveChallengeTags();

		StartCoroutine(AddCoins(rewardCoins, WriteWordRoot.transform.position, Vector3.one, false));
		ChallengeSound(hiddenBookAudio);

		yield return null;
		collectSpecialWordNumber = -1;
	}

	/// <summary>
	/// The end of a half. The first half (the word less its last letter) goes on to the second
	/// (all letters) with a new timer; the second half, or all words found, ends the run and
	/// shows the result.
	/// </summary>
	IEnumerator Cht_Timeout() {
		yield return null;
		if (finishAllStepChallenge) {
			yield break;
		}

		// The rebuild destroys the letter buttons a running swipe still holds.
		if (startClickToWords) {
			UnselectToCards();
		}

		bool allFound = wordCounterCompleted >= wordCompleted.Length;

		if (roundTimerID < 3 && !allFound) {
			finishOneStepChallenge = true;
			roundTimerID = 3;
			challengeNewCard = true;

			for (int i = 0; i < allWordLines.Length; i++) {
				allWordLines[i].canChallengeDisaplay = true;
			}

			StartCoroutine(CircleWordBuilder());

			chal_time = new chtime(max_challenge_timer, false);
			chal_time.PauseTimer(true);
			ChallengeTimerUpdate();

			NewStepMessage("شروع نیمه دوم");
			ChallengeSound(startChallengeAudio);

			yield return null;
			while (rearrangeCircleWord) {
				yield return null;
			}
			if (!finishAllStepChallenge) {
				chal_time.PauseTimer(false);
			}
			yield break;
		}

		finishAllStepChallenge = true;
		completedLevelNow = true;
		if (chal_time != null) {
			chal_time.PauseTimer(true);
		}

		if (currentChallengeValue > cht_store.mst.points) {
			cht_store.mst.points = currentChallengeValue;
		}
		SaveChallengeData();

		GameCenter.new_chtag.score += currentChallengeValue;
		GameCenter.new_chtag.day_score = cht_store.mst.points;
		if (allFound) {
			GameCenter.new_chtag.win++;
			GameCenter.new_chtag.re_win++;
		} else {
			GameCenter.new_chtag.lost++;
			GameCenter.new_chtag.re_lost++;
		}
		SaveChallengeTags();
		send_challenge_detail(allFound ? "win" : "lost");

		yield return new WaitForSeconds(1.5f);

		// Won: every word found. Otherwise the time ran out.
		ItemScript panel = allFound ? challengeCompletedPanel : lastChallengePanelUI;
		panel.SetText("امتیاز: " + currentChallengeValue);
		panel.SetMainText("بهترین امتیاز امروز: " + cht_store.mst.points + " از " + cht_store.mst.max_points);
		panel.gameObject.SetActive(true);

		if (allFound) {
			ChallengeSound(victorySelectAudio);
		}
	}
}
