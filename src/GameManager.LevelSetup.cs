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

public partial class GameManager : MonoBehaviour {
	/*Level play*/
	// The saved current level of the chapter (1-based); set only by LoadStartLevels.
	private int mainLevelNumber;
	// The Persian month text, worked out once per run (Awake).
	private static string versionMonthText = string.Empty;
	// Bonus words already credited, in every level; loaded on first use, saved under "hwu".
	private List<string> usedHiddenWords;

	void SetupLevel() {
		LoadStartLevels();

		// A fresh save has no chapter yet: the first launch starts at chapter 1, level 1.
		if (chapterNumber < 1) {
			chapterNumber = 1;
			levelNumber = 1;
			mainLevelNumber = 1;
			fakeLevel = Mathf.Max(1, fakeLevel);
			SaveLevels();
			levelNumberText.text = fakeLevel.ToString();
		}
	}

	void SetupDataWords() {
		TextAsset chapterAsset = GameCenter.GetAssets(chapterNumber);
		chapterWords = JsonUtility.FromJson<chapterM>(GameCenter.TryDecrypt_2V(chapterAsset.text));
		wordCA level = chapterWords.levels[levelNumber - 1];

		// The circle letters carry no "آ", so a typed word compares with the stored words as they
		// are normalised.
		mainWordText = level.mainWordText.Replace("آ", "ا");

		// A shuffle kept for this level ("stRand") is used when it holds the same letters.
		if (!GameCenter.challengeTimer && PlayerPrefs.HasKey("stRand")) {
			string shuffled = PlayerPrefs.GetString("stRand", string.Empty);
			char[] shuffledLetters = shuffled.ToCharArray();
			char[] wordLetters = mainWordText.ToCharArray();
			Array.Sort(shuffledLetters);
			Array.Sort(wordLetters);
			if (new string(shuffledLetters) == new string(wordLetters)) {
				mainWordText = shuffled;
			}
		}

		wordCompleted = new bool[level.words.Length];
		hiddenWordCompleted = new bool[level.hiddenWord != null ? level.hiddenWord.Length : 0];

		minLenNumber = int.MaxValue;
		maxLenNumber = 0;
		for (int i = 0; i < level.words.Length; i++) {
			minLenNumber = Mathf.Min(minLenNumber, level.words[i].Length);
			maxLenNumber = Mathf.Max(maxLenNumber, level.words[i].Length);
		}
		if (level.words.Length == 0) {
			minLenNumber = 0;
		}

		// The hint scan runs over lines x letters of the longest word, holes included.
		allWordsNumber = level.words.Length * maxLenNumber;

		// One slot per letter plus one, as the select loop indexes up to the letter count.
		circleWordSelect = new GameObject[mainWordText.Length + 1];
	}

	void GenerateWordsInRows() {
		wordCA level = chapterWords.levels[levelNumber - 1];
		string[] words = level.words;

		// SetupRows edits the row template, so it runs before the rows are cloned.
		SetupRows(words.Length, maxLenNumber);

		// One star each for starsNumber lines, longest first (the first line wins a tie).
		int[] stars = new int[words.Length];
		int starsLeft = Mathf.Clamp(level.starsNumber, 0, words.Length);
		for (; starsLeft > 0; starsLeft--) {
			int best = -1;
			for (int i = 0; i < words.Length; i++) {
				if (stars[i] == 0 && (best < 0 || words[i].Length > words[best].Length)) {
					best = i;
				}
			}
			stars[best] = 1;
		}

		// The first half of a challenge has the main word less its last letter.
		string challengeLetters = string.Empty;
		if (GameCenter.challengeTimer) {
			challengeLetters = GetchallengeTimerWords(mainWordText, roundTimerID);
		}

		allWordLines = new WordLineScript[words.Length];
		for (int i = 0; i < words.Length; i++) {
			GameObject row = Instantiate(mainRowLine);
			row.name = mainRowLine.name + "_" + (i + 1);
			FixParent(row, mainAnswerPanel);
			row.SetActive(true);

			string word = words[i];
			WordWriteText[] cells = new WordWriteText[word.Length];
			for (int k = 0; k < word.Length; k++) {
				GameObject cellObj = Instantiate(mainWordRows.gameObject);
				cellObj.name = mainWordRows.gameObject.name + "_" + (k + 1);
				FixParent(cellObj, row.transform);
				cellObj.SetActive(true);

				cells[k] = cellObj.GetComponent<WordWriteText>();
				cells[k].displayWord = false;
				cells[k].SetLetter(word[k].ToString());
			}

			WordLineScript line = row.GetComponent<WordLineScript>();
			line.totalWords = cells;
			line.coinsStarsNumber = stars[i];
			line.canChallengeDisaplay = !GameCenter.challengeTimer || CanSpellWord(word, challengeLetters);
			allWordLines[i] = line;
		}
	}

	// True when every letter of the word is among the given letters (each letter used once).
	bool CanSpellWord(string word, string letters) {
		List<char> left = new List<char>(letters.Replace("آ", "ا").ToCharArray());
		foreach (char c in word.Replace("آ", "ا")) {
			if (!left.Remove(c)) {
				return false;
			}
		}
		return true;
	}

	void StartupLevels() {
		// Words found before a restart are written back onto their lines and counted again.
		DisplayNormalFindingWords();
		wordCounterCompleted = 0;
		for (int i = 0; i < wordCompleted.Length; i++) {
			if (wordCompleted[i]) {
				allWordLines[i].WriteLine();
				wordCounterCompleted++;
			}
		}

		// Hint letters given before a restart.
		DisplayGuessWords();

		ChallengeTimerSetup();
	}

	IEnumerator GuessWordEffect() {
		while (rearrangeCircleWord) {
			yield return new WaitForEndOfFrame();
		}

		if (guessWordEffect) {
			guessWordEffect.enabled = false;
			guessWordEffect.enabled = true;
		}
	}

	/*Bonus words*/
	string HiddenWordKey(string word) {
		return word.Replace("آ", "ا").Replace(" ", string.Empty).Trim();
	}

	void SetupHiddenWordsAsset() {
		hiddenList.Clear();

		TextAsset dictionaryAsset = GameCenter.GetRoots("dictionary");
		if (dictionaryAsset != null) {
			wdic dictionary = JsonUtility.FromJson<wdic>(GameCenter.TryDecrypt_2V(dictionaryAsset.text));
			if (dictionary != null && dictionary.wordsMean != null) {
				foreach (wmean w in dictionary.wordsMean) {
					if (w == null || string.IsNullOrEmpty(w.name)) {
						continue;
					}
					string key = HiddenWordKey(w.name);
					if (key != string.Empty) {
						hiddenList.Add(key);
					}
				}
			}
		}

		finishLoadWords = true;
	}

	bool CheckingHiddenWords(string word) {
		if (!finishLoadWords) {
			return false;
		}
		return hiddenList.Contains(HiddenWordKey(word));
	}

	List<string> LoadUsedHiddenWords() {
		if (usedHiddenWords == null) {
			string saved = GameCenter.LoadGame("hwu", string.Empty);
			usedHiddenWords = new List<string>(saved.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
		}
		return usedHiddenWords;
	}

	bool GetUsingHiddenWords(string word) {
		return LoadUsedHiddenWords().Contains(HiddenWordKey(word));
	}

	void SaveHiddenWords() {
		List<string> used = LoadUsedHiddenWords();
		string key = HiddenWordKey(mainWriteText);
		if (!used.Contains(key)) {
			used.Add(key);
		}
		// One word a line.
		GameCenter.SaveGame("hwu", string.Join("\n", used.ToArray()));
	}

	/*Hints*/
	void SendHint(bool noCoins) {
		if (noCoins) {
			return;
		}

		// Hints used in this level ("ghint") or in today's challenge ("ghint_ch").
		string key = GameCenter.challengeTimer ? "ghint_ch" : "ghint";
		PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + 1);
	}

	public void SetupFreeHint() {
		if (!freeHintsButton) {
			return;
		}

		bool available = MobileAds.mobile_ads && MobileAds.mobile_ads.videoAdsStatus != null && MobileAds.mobile_ads.videoAdsStatus.videoAdsAvailable;
		freeHintsButton.SetActive(available);
	}

	/*Messages*/
	void RewardForUpdate() {
		if (!StartupGame._startupGame || !MessageScript._message) {
			return;
		}

		rewUp reward = StartupGame._startupGame.updateReward;
		if (reward == null || reward.reward <= 0 || string.IsNullOrEmpty(reward.code)) {
			return;
		}
		if (GameCenter.LoadGame("pdfrSu", string.Empty) == reward.code) {
			return;
		}

		// Saved first, so the reward is given once.
		GameCenter.SaveGame("pdfrSu", reward.code);

		StartCoroutine(AddCoins(reward.reward, MessageScript._message.transformCoins.position, Vector3.one * 1.45f, true));

		msgClass mOption = new msgClass();
		mOption.message_id = "UpdateReward";
		mOption.title_text = "جایزه بروز رسانی";
		mOption.ok_button_text = "قبول";
		mOption.cancel_button = false;
		mOption.coins_ui = true;
		mOption.coins_ui_text = "+" + reward.reward;
		mOption.description_text = "ممنون که بازی را بروز کردی!\nجایزه را گرفتی";

		MessageScript._message.ShowNewMessage(mOption);
	}

	void NewLevelMessage() {
		msgClass mOption = new msgClass();

		if (GameCenter.push_new_update) {
			mOption.message_id = "EndGame_Update";
			mOption.title_text = "بروز رسانی جدید!";
			mOption.ok_button_text = "بله";
			mOption.cancel_button_text = "خیر";
			mOption.description_text = "نسخه جدید بازی با مراحل بیشتر عرضه شده\n آیا بروز می کنید؟";
		} else {
			mOption.message_id = "EndGame";
			mOption.title_text = "تبریک!";
			mOption.ok_button_text = "بله";
			mOption.cancel_button_text = "نه";
			mOption.description_text = "همه مراحل را تمام کردی!\nمراحل جدید به زودی می رسد.\nنظرت را برای ما می فرستی؟";
		}

		MessageScript._message.ShowNewMessage(mOption);
	}

	IEnumerator SetMessageNotification() {
		yield break;
	}
}
