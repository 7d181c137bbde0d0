/*
 * Runs the main game scene controller, covering both the main menu and the play screen, with the
 * mainMenu flag choosing which setup path Awake and Start take. Awake sets the static _interface
 * instance, reuses or creates the purchase and music objects that persist between scenes, and
 * loads either a challenge or a normal level before Start builds the letter circle, answer rows
 * and timers. Update then drives selection, hidden words and the challenge clock each frame, plus
 * the exit key, native ads and both offer countdowns. Several flags are static, so their values
 * carry over from one scene load to the next.
 */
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
	public MyPassLock mpc;

	/// <summary>
	/// Set per scene: true for the menu scene, false for the play scene; Awake, Start and Update
	/// branch on it.
	/// </summary>
	public bool mainMenu;
	public bool isWordCounter;
	public bool tryDecrypt;

	/*Settings 1*/
	public LayerMask circleLayer;
	public int chapterNumber = 1;
	public int levelNumber = 1;
	public int allWordsNumber;
	public int maxLenNumber;
	public int minLenNumber;

	public string mainWordText = string.Empty;
	private string mainWriteText = string.Empty;

	/*Settings 2*/
	private bool nativeBannerLoad2 = true;
	private int maxCurrentLevel = 1;
	public int fakeLevel = 1;
	public Vector2 chapterWordsRandom = new Vector2(34f, 100f);

	/// <summary>
	/// Open windows in opening order; EscapeManager treats the list as a stack and closes the last
	/// entry first.
	/// </summary>
	public List<GameObject> escapeList = new List<GameObject>();
	public List<int> escapeListx = new List<int>();
	public string findMainWx = string.Empty;

	private int roundTimerID = 2;

	/*Add word Actions*/
	private List<int> normalWordAdd = new List<int>();
	private List<int> guessWordList = new List<int>();

	private List<int> hiddenWordAdd = new List<int>();
	private int currentChapterStop = -1;
	private int collectSpecialWordNumber = -1;

	/*Main Word to Check So Much in Life and game*/
	private List<string> hiddenList = new List<string>();

	public string splitWordTest = string.Empty;
	/// <summary>
	/// Static, so a value set in one scene is still there when the menu scene starts; Start opens
	/// the chapter list after a short delay when it is true.
	/// </summary>
	private static bool displayChapters;
	/*--------------*/
	public chpN chapterManager;
	public chapterM chapterWords;
	public bool[] wordCompleted;
	public bool[] hiddenWordCompleted;
	/*--------------*/
	public GameObject[] tutorialsPanel;
	public GameObject challengeTutorial;
	public ItemScript gameShopPanel;

	public GameObject askFriendsButton;
	public GameObject freeHintsButton;
	public GameObject specialWordsButton;
	/*--------------*/
	public Text levelNumberText;
	public Text coinsNumberText;
	public ParticleSystem coinsNumberEffect;
	public GameObject coinsMain;
	public ItemScript coinsFake;
	public Animator guessWordEffect;
	/*--------------*/
	public CircleWordScript circleWordScript;
	private CircleWordScript[] circleWords;
	public Transform circleWordParent;

	public GameObject curvedLine;
	private GameObject[] pointCurve;

	public LineRenderer lineRender;
	public GameObject connsx;

	public GameObject WriteWordRoot;
	public Text WriteWordText;
	public WordWriteText mainWordRows;
	public Transform mainAnswerPanel;
	public Transform mainAnswerChallengePanel;
	public ItemScript mainAnswerChallengeHelpPanel;
	public GameObject mainRowLine;
	private WordLineScript[] allWordLines;

	public ItemScript specialWordsListPanel;
	public Transform sp_parent;
	public ItemScript sp_mainRowLine;
	private WordLineScript[] sp_allWordLines;
	public WordWriteText sp_mainWordText;

	public ItemScript dailyChallenge_menu;
	/*--------------*/

	public GameObject completedPanel;
	public AudioSource completedAudio;
	public GameObject levelCompletedButton;
	public GameObject chapterCompletedPanel;
	public Text chapterCompletedReward;
	public Image completedImage;
	public Sprite[] completedType;
	public ItemScript addCoinsEffect;
	/*--------------*/
	public GameObject mainChestOpen;
	public GameObject tutorialOpenChest;
	/***///Notification
	public ItemScript dailyBonusPanel;
	public ItemScript alreadyWordAlarm;
	public ItemScript startStepAlarm;
	public ItemScript lessCoinsAlarm;

	public ItemScript hiddenWordsUI;
	public ItemScript hiddenWordsPanel;
	public ItemScript findingWordsPanel;
	public ItemScript challengeWordsUI;
	public ItemScript lastChallengePanelUI;
	public ItemScript challengeCompletedPanel;
	public float pitchEffect;
	/*--------------*/
	public MoveEffect[] pointsEffect;
	public GameObject hitEffect;
	public GameObject gameRatePanel;
	/*--------------*/
	public AudioSource[] autoSelectSource;
	public AudioClip faliedSelectAudio;
	public AudioClip closeButtonSelectAudio;
	public AudioClip guessSelectAudio;
	public AudioClip skillSelectAudio;
	public AudioClip victorySelectAudio;
	public AudioClip collectCoinsAudio;
	public AudioClip rearrangeAudio;
	public AudioClip addCoinsAudio;
	public AudioClip chestButtonAudio;
	public AudioClip lessCoinsAudio;
	public AudioClip fullHideenWordsAudio;
	public AudioClip openBookAudio;
	public AudioClip hiddenBookAudio;
	public AudioClip addToBookAudio;
	public AudioClip pointRewardAudio;
	public AudioClip addPointChallenge;
	public AudioClip startAddPointsEffect;
	public AudioClip waveAudioProgressBar;
	public AudioClip reduceCoinsAudio;
	public AudioClip startChallengeAudio;

	public GameObject musicManager;
	public Toggle soundSetting;
	public Toggle musicSetting;

	/**///IAP
	public GameObject _inAppPurchase;
	public Sprite normalCard;
	public Sprite starCard;
	/*--------------*/

	public GameObject clickOff;
	public GameObject loadingDisplayPanel;
	public GameObject loadingDisplayPanelB;

	public ItemScript pauseMenu;
	public ItemScript challengeButton;
	/*--------------*/
	public ItemScript hintOffer;
	public GameObject newUpdateButton;
	private bool previousLevels;
	/*--------------*/
	public static GameManager _interface;
	public Text lastVersionText;

	private chstore cht_store;
	/*--------------*/
	public ItemScript naitveAdsPanel;
	public ItemScript naitveAds2Panel;
	public ItemScript televisionButton;
	public GameObject naitveAdsPanelRoot;
	/*--------------*/
	public static storeT offer_store;
	public static bool hint_show_timer;
	private DateTime hOfferDate;
	private chtime hint_offer_Time;
	/*---ADs Management--*/
	public float timer_ad;
	/// <summary>
	/// Static count of ad-worthy events, kept across scene loads; FullscreenBannerAdUpdate shows an
	/// ad when it reaches fu_admax.
	/// </summary>
	private static int fu_adCounter;
	/// <summary>
	/// Static flag that Start sets in the play scene and clears in the menu scene, so returning to
	/// the menu from a level asks for a fresh native banner.
	/// </summary>
	private static bool nativeAdManager;

	private bool nativeBannerLoad;
	/*--------------*/
	private bool fixedChallengeTime;
	private chtime chal_time;

	private Thread threadConnect;
	private string jsonData;
	public static int max_challenge_days;
	private string[] store_text;

	private bool finishLoadWords;
	private int maxFindPoints;
	private int maxFindPoints_Orginal;
	private int maxFindingEndStep;

	public ItemScript dictionaryPanel;

	/*Solver Card List*/
	private GameObject[] circleWordSelect;
	private bool circleSelectActive;
	private int circleSelectNumber;
	private bool startClickToWords;
	private bool rearrangeCircleWord;
	private Vector3 currentCurvePos;
	private int wordCounterCompleted;

	public bool setFailed;
	private bool startOnceProcess;

	/*
	* HiddenWords
	*/
	public bool openHiddenBookPanel;
	private bool challengeForceRoundFinished;
	private bool finishOneStepChallenge;
	public bool finishAllStepChallenge;

	public int xpNumber;
	private bool openCollect;
	public bool pauseToOpenNewWindows;
	private bool pauseToAddCoins;
	public bool openDailyBonus;
	private bool fastChance;

	/*completed Messages*/
	bool waitingForRating;
	bool rateWaite;
	public bool completedLevelNow;

	/*NextLevel*/
	bool chapterListBuilt;
	private bool nextLevelStart;
	private bool sharingNextLevel;

	private bool levelIsBuild;
	public static bool newLevelInWay;

	/*ExitPage*/
	private bool escapeKey;

	/*Cancel Update*/
	private static bool cancelUpdate;
	public static bool free_replay;

	/*Daily Challenge*/
	private DateTime fixed_date;
	public static bool displayChallengeStartup;
	private bool sp_lastopen;

	/*CounterWord*/
	private int counterRow;

	/*Pc word completed*/
	private bool startPointProgress;
	public bool startUpdateProgress;
	private bool fastCompletedPoints;
	private bool restartCircleWords;
	private bool challengeNewCard;
	private float first_time_store;

	public ItemScript userSpecialOffer;
	private ItemScript offer_win;
	private chtime user_offer_time;

	public ItemScript allSpecialOffer;
	private ItemScript all_offer_win;

	private static Func<string, char, string> cv;
	void Awake() {
		GameCenter.passLock = mpc.passLock;

		LoadChallengeTags();
		RateGame.AndroidClass.appPackageName = "com.evrevio.fandogh";
		RateGame.AndroidClass.gameDeveloperName = "plus9games";
		_interface = this;

		// Looks up an existing purchase object by name and only instantiates the prefab when none
		// exists; the copy is renamed to the prefab name so the next scene's Find matches it and
		// no duplicate is created.
		GameObject purchaseObject = GameObject.Find("_InAppPurchase");
		if (purchaseObject == null) {
			purchaseObject = Instantiate(_inAppPurchase);
			purchaseObject.name = _inAppPurchase.name;
			_inAppPurchase = purchaseObject;
		} else {
			_inAppPurchase = purchaseObject;
		}

		if (MobileAds.mobile_ads) {
			store levelStore = LoadJsonLevels();
			// Banners stay closed while the saved total level count is below startupNewBanner.
			if (levelStore.allLv < startupNewBanner) {
				MobileAds.mobile_ads.onCloseBanners = true;
			} else {
				MobileAds.mobile_ads.onCloseBanners = false;
			}
			MobileAds.mobile_ads.SetupNativeBanner(mainMenu);
		}

		MobileAds.mobile_ads.plus9Banner = false;
		if (StartupGame._startupGame) {
			StartupGame._startupGame.FadePage(false);
		}
		CoinsUpdate();
		/***/
		if (!mainMenu) {
			Debug.Log("GameCenter.challengeTimer: " + GameCenter.challengeTimer);
			// In challenge mode the chapter and level come from the saved challenge record rather
			// than from SetupLevel, and fakeLevel still shows the player's normal progress.
			if (GameCenter.challengeTimer) {
				store levelStore = LoadJsonLevels();
				fakeLevel = levelStore.allLv;

				cht_store = new chstore();
				LoadChallengeData();
			} else {
				SetupLevel();
			}
			SetupDataWords();

 			// The hidden-word count is taken only after SetupDataWords has filled
 			// hiddenWordCompleted; a level with no hidden word passes 0.
 			if (GameCenter.challengeTimer) {
				int hiddenWordCount = 0;
				if (chapterWords.levels[levelNumber - 1].hiddenWord != null) {
					hiddenWordCount = hiddenWordCompleted.Length;
				}
				cht_store.SpecialSetup(hiddenWordCount);
                LoadChallengeData();
			}
			// The level starts 0.375 seconds later, after Start has run its setup coroutines.
			Invoke("StartupLevels", 0.375f);

			pauseMenu.eventHidden[0].SetActive(GameCenter.challengeTimer);
			pauseMenu.eventShow[1].SetActive(!GameCenter.challengeTimer);
		} else {
			GameCenter.tryDecrypt = tryDecrypt;
			if (StartupGame._startupGame) {
				max_challenge_days = StartupGame._startupGame.challenges.Length;
			} else {
				// Fallback day count used when the menu runs without the startup object, for
				// example when the scene is opened directly.
				max_challenge_days = 270;
			}
		}

		// Same find-or-instantiate pattern as the purchase object, so one music manager survives
		// across scenes.
		GameObject musicObject = GameObject.Find("__MusicManager");
		if (musicObject == null) {
			musicObject = Instantiate(musicManager);
			musicObject.name = musicManager.name;
			musicManager = musicObject;
		} else {
			musicManager = musicObject;
		}

		LoadAudioStore();

		if (lastVersionText) {
			// versionMonthText is reused once set, so the month text is worked out at most once per
			// run. In the editor the current Persian month is written to the resource file that
			// builds read back.
			string monthText = versionMonthText;
			if (monthText == string.Empty) {
				if (Application.isEditor) {
					string pathMonth = Application.dataPath + "/Resources/MonthDate.txt";
					monthText = PersianDateTime.Now.ToString("MMMM yyyy");
					File.WriteAllText(pathMonth, monthText);
				} else {
					TextAsset monthAsset = GameCenter.GetRoots("MonthDate");
					if (monthAsset != null) {
						monthText = monthAsset.text;
					}
				}
			}

			versionMonthText = monthText;
			lastVersionText.text = "Version " + Application.version + "\n" + monthText;
		}

		if (televisionButton) {
			televisionButton.gameObject.SetActive(false);
		}
	}


	public void NamaBanner(bool act) {
		if (nativeBannerLoad2) {
			if (MobileAds.mobile_ads.onWindowsNativeBanner) {

			}
		}
	}

	/// <summary>
	/// Clears both native-banner flags so AdsUpdate fills the panels again once ads are available,
	/// and hides the main-menu ad panel meanwhile.
	/// </summary>
	public void LoadNativeAds() {
		MobileAds.mobile_ads.plus9Banner = false;
		nativeBannerLoad = false;
		nativeBannerLoad2 = false;

		if (naitveAdsPanel) {
			naitveAdsPanel.gameObject.SetActive(false);
		}
		if (televisionButton) {
			televisionButton.eventShow[0].GetComponent<Animator>().Play("ShowAdGameB");
		}
	}
	void Start() {
		// An empty install date marks the first run: the update reward code is stored once and the
		// current time is saved as the install date.
		string installDate = GameCenter.LoadGame("inDate", string.Empty);
		if (string.IsNullOrEmpty(installDate)) {
			if (StartupGame._startupGame) {
				rewUp reward = StartupGame._startupGame.updateReward;
				GameCenter.SaveGame("pdfrSu", reward.code);
			}
			GameCenter.SaveGame("inDate", DateTime.Now.ToString());
		}

		if (!mainMenu) {
			if (GameCenter.challengeTimer) {
				// Challenge levels write answers into the challenge panel, so later calls that use
				// mainAnswerPanel reach that panel instead.
				mainAnswerPanel = mainAnswerChallengePanel;
			}

			StartCoroutine(DailyBonusStartup());
			StartCoroutine(CircleWordBuilder());
			WriteWordEmpty();
			GenerateWordsInRows();
			StartCoroutine(HiddenWordUpdate(false));

			DisplayFindingWords();
			StartCoroutine(GuessWordEffect());
			if (!GameCenter.challengeTimer) {
				store levelStore = LoadJsonLevels();
				GameCenter.SendTag("Chapter", levelStore.lastCh);
				GameCenter.SendTag("Level", levelStore.lastLv);
				GameCenter.SendTag("CurrentLevel", fakeLevel);

				send_chapter_detail();

				Invoke("SetupHiddenWordsAsset", 0.25f);
				StartCoroutine(SetMessageNotification());
			} else {
				SetupHelpChallenge();
			}
		} else {
			if (displayChapters) {
				Invoke("ChapterManager", 0.15f);
			}
			store levelStore = LoadJsonLevels();
			fakeLevel = levelStore.allLv;
			StartCoroutine(DailyBonusStartup());
			if (newLevelInWay) {
				newLevelInWay = false;
				Invoke("NewLevelMessage", 1.5f);
			}
			Invoke("OpenNotificationSetting", 0.1f);
			StartCoroutine(Menu_SetupDailyChallenge());

			if (MobileAds.mobile_ads) {
				StartCoroutine(MobileAds.mobile_ads.ServerMessageUpdate());
			}
		}

		NamaBanner(false);
		// On entering the menu after a level, the previous native ad is dropped and a new banner
		// is requested, either through the game's own banner coroutine or the native banner
		// request.
		if (mainMenu && nativeAdManager) {
			nativeAdManager = false;
			nativeBannerLoad = false;
			naitveAdsPanel.gameObject.SetActive(false);
			MobileAds.nativeAd = null;

			if (MobileAds.mobile_ads.getBannerAdsEvent) {
				StartCoroutine(MobileAds.mobile_ads.Plus9GamesBanner());
			} else {
				MobileAds.mobile_ads.requestNativeBannerAd();
			}
		}

		if (!mainMenu && !nativeAdManager) {
			nativeAdManager = true;
		}

		StartCoroutine(HintOfferSetup());
		/*Only „Åå Play Game*/
		if (!mainMenu) {
			CurvedRender();
			start_store_time();
			SpecialOfferForUser();
		} else {
			GameCenter.OnSendAnalyticsVersion();
		}
		StartCoroutine(SpecialOfferForAll());
	}

	/// <summary>
	/// Makes one hidden curve point per letter plus one spare; for a five-letter main word that is
	/// six points under curvedLine. Update feeds connsx's position to CurveLineUpdate while a
	/// selection is in progress.
	/// </summary>
	private void CurvedRender() {
		int pointCount = mainWordText.Length + 1;
		pointCurve = new GameObject[pointCount];
		for (int i = 0; i < pointCount; i++) {
			pointCurve[i] = new GameObject("wordrender_" + (i + 1));
			pointCurve[i].AddComponent<CurvedLinePoint>();
			pointCurve[i].SetActive(false);
			pointCurve[i].transform.SetParent(curvedLine.transform);
			pointCurve[i].transform.localScale = Vector3.one;
			pointCurve[i].transform.position = Vector3.zero;
			pointCurve[i].transform.eulerAngles = Vector3.zero;
		}
	}

	/// <summary>
	/// Waits each frame until the ad service has loaded its message data, then decides whether the
	/// hint offer is live.
	/// </summary>
	public IEnumerator HintOfferSetup() {
		while(!MobileAds.mobile_ads.loadMessageData) {
			yield return new WaitForEndOfFrame();
		}

		if (offer_store == null) {
			yield break;
		}
		hOfferDate = StringToDateTime(offer_store.date);
		// A result of zero or more means the offer date has already passed, so the offer is marked
		// ended and nothing is shown.
		int actDate = DateTime.Compare(DateTime.Now, hOfferDate);

		Debug.Log("offer_store: " + actDate + " , " + JsonUtility.ToJson(offer_store));
		if (actDate >= 0) {
			offer_store.endTime = true;
			yield break;
		}

		if (offer_store.endTime) {
			yield break;
		}

		/*Less Coins Offers*/
		if (offer_store.type == "noti") {
			hint_show_timer = true;
		}

		Debug.Log("Hint Offer: " + offer_store.time + " , " + offer_store.count);
		if (offer_store.time <= 0 || offer_store.count <= 0 || hintOffer == null) {
			yield break;
		}

		// The offer date is still ahead here, so the absolute difference is the time left; an
		// offer ending in 90 minutes gives 5400 seconds for the countdown.
		TimeSpan date = DateTime.Now.Subtract(hOfferDate);
		int seconds = Mathf.Abs(Convert.ToInt32(date.TotalSeconds));
		Debug.Log("seconds: " + seconds + " , " + hOfferDate + " , " + hint_show_timer);

		hintOffer.SetMainText(hintCoins.ToString());

		hintOffer.gameObject.SetActive(hint_show_timer);
		hint_offer_Time = new chtime(seconds, true);
		// Placeholder text that stays until HintOfferUpdate writes the first real countdown value.
		hintOffer.SetText("59:59");
	}

	/// <summary>
	/// Called every frame; it does nothing until a countdown exists and stops once that countdown
	/// has timed out, so HintOffer_Timeout is started only on the frame the time runs out.
	/// </summary>
	public void HintOfferUpdate() {
		if (hintOffer == null) {
			return;
		} else if (hint_offer_Time == null) {
			return;
		} else if (hint_offer_Time.timeout) {
			return;
		}

		hint_offer_Time.TextUpdate(hintOffer.textUI, false);
		if (hint_offer_Time.timeout) {
			StartCoroutine(HintOffer_Timeout());
		}
	}
	/// <summary>
	/// Waits a frame, then saves the offer with endTime set under the offst key so it stays ended
	/// later, and hides the button.
	/// </summary>
	IEnumerator HintOffer_Timeout() {
		yield return new WaitForEndOfFrame();
		offer_store.endTime = true;

		string sr_json = JsonUtility.ToJson(offer_store);
		GameCenter.SaveGame("offst", sr_json);

		hintOffer.SetMainText(hintCoins.ToString());
		hintOffer.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clearing a flag makes AdsUpdate fill that panel again on the next frame: the menu panel in
	/// the main menu, the window panel in the play scene.
	/// </summary>
	public void Plus9GameBannerUpdate() {
		/*Daily Banner for Main Menu*/
		if (mainMenu) {
			nativeBannerLoad = false;
			return;
		}

		/*Daily Banner for Menu*/
		nativeBannerLoad2 = false;
	}
	/// <summary>
	/// Each flag stays false while its panel waits for content; once an ad is present the panel is
	/// filled, the impression is reported once, and the flag is set so the same ad is not refilled
	/// every frame.
	/// </summary>
	public void AdsUpdate() {
		if (!nativeBannerLoad) {
			if (MobileAds.mobile_ads && MobileAds.nativeAd != null) {
				string desc = MobileAds.nativeAd.getDescription();
				string title = MobileAds.nativeAd.getTitle();
				string action = MobileAds.nativeAd.getCallToAction();

				Texture2D texture = MobileAds.nativeAd.getIcon();
				Sprite sprite2D = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

				if (naitveAdsPanel) {
					naitveAdsPanel.SetText(desc);
					naitveAdsPanel.SetMainText2(title);
					naitveAdsPanel.SetMainText(action);
					naitveAdsPanel.orginalUI.sprite = sprite2D;
				}

				MobileAds.nativeAd.onShown();
				nativeBannerLoad = true;

				/*Activation for native banner in main menu*/
				if (naitveAdsPanel && MobileAds.mobile_ads.onMenuNativeBanner) {
					naitveAdsPanel.gameObject.SetActive(false);
					naitveAdsPanel.gameObject.SetActive(true);
				}
			}
		}

		if (!nativeBannerLoad2) {
			if (MobileAds.mobile_ads && MobileAds.nativeAd2 != null) {
				string title = MobileAds.nativeAd2.getTitle();
				string desc = MobileAds.nativeAd2.getDescription();
				string action = MobileAds.nativeAd2.getCallToAction();

				Texture2D texture = MobileAds.nativeAd2.getIcon();

				Texture2D largeTexture = MobileAds.nativeAd2.getLandscapeBannerImage();
				Sprite sprite2D = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				Sprite largeSprite2D = Sprite.Create(largeTexture, new Rect(0, 0, largeTexture.width, largeTexture.height), new Vector2(0.5f, 0.5f));

				naitveAds2Panel.SetText(title);
				naitveAds2Panel.SetMainText2(desc);
				naitveAds2Panel.SetMainText(action);

				naitveAds2Panel.orginalUI.sprite = sprite2D;
				naitveAds2Panel.warningUI.sprite = sprite2D;
				naitveAds2Panel.progressUI.sprite = largeSprite2D;

				MobileAds.nativeAd2.onShown();
				nativeBannerLoad2 = true;

				/*Activation for native banner in windows*/
				televisionButton.gameObject.SetActive(false);
				televisionButton.gameObject.SetActive(true);
			}
		}
	}
	/// <summary>
	/// Fills the menu ad panel right away; with no native ad loaded the texts and sprite are set to
	/// null.
	/// </summary>
	public void UpdateBanner() {
		string title = null;
		string desc = null;
		string action = null;

		Texture2D texture = null;
		Sprite sprite2D = null;

		if (MobileAds.nativeAd != null) {
			title = MobileAds.nativeAd.getTitle();
			desc = MobileAds.nativeAd.getDescription();
			action = MobileAds.nativeAd.getCallToAction();

			texture = MobileAds.nativeAd.getIcon();
			sprite2D = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}

		if (naitveAdsPanel) {
			naitveAdsPanel.SetText(title);
			naitveAdsPanel.SetMainText2(desc);
			naitveAdsPanel.SetMainText(action);
			naitveAdsPanel.orginalUI.sprite = sprite2D;
		}

		nativeBannerLoad = true;
		if (naitveAdsPanel && MobileAds.mobile_ads.onMenuNativeBanner) {
			naitveAdsPanel.gameObject.SetActive(false);
			naitveAdsPanel.gameObject.SetActive(true);
		}
	}

	// Update is called once per frame
	void Update() {
		if (!mainMenu) {
			// Returns before everything below, so the exit key, ads and offer countdowns also
			// pause while the completion screen is up.
			if (completedLevelNow) {
				return;
			}
			UpdateCircleWordSelect();
			UpdateConnectWordEffect();
			if (startClickToWords && circleSelectNumber > 0) {
				CurveLineUpdate(circleSelectNumber, connsx.transform.position, true);
			}
			HiddenWordsManager();
			ChallengeTimerUpdate();
		}

		ExitUpdate();
		AdsUpdate();
		HintOfferUpdate();
		SpecialOfferForUserUpdate();
	}

	public void LoadingPanel(bool act) {
		loadingDisplayPanel.SetActive(act);
	}

	public void LoadingTopPanel(bool act) {
		loadingDisplayPanelB.SetActive(act);
	}

	/// <summary>
	/// Scans every source and keeps the last one that is not playing; it returns null when all are
	/// busy.
	/// </summary>
	public AudioSource GetAudioSource() {
		AudioSource idleSource = null;
		for (int i = 0; i < autoSelectSource.Length; i++) {
			if (!autoSelectSource[i].isPlaying) {
				idleSource = autoSelectSource[i];
			}
		}
		return idleSource;
	}

	/// <summary>
	/// Pausing records the time; on resume UpdateFullscreenAds compares the time spent away with
	/// ful_adtime.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus) {
		Debug.Log(pauseStatus);
		if (!pauseStatus) {
			StartCoroutine(UpdateFullscreenAds());
		} else {
			timer_ad = Time.unscaledTime;
		}
	}

	public IEnumerator UpdateFullscreenAds() {
		yield return new WaitForEndOfFrame();
		Debug.Log((Time.unscaledTime - timer_ad) + " , " + ful_adtime);
		// After a long enough absence the counter is given fu_admax + 10, which always reaches the
		// threshold, so an ad shows unless the return came from the purchase flow; that purchase
		// flag is cleared either way.
		if (Time.unscaledTime - timer_ad >= ful_adtime) {
			timer_ad = Time.unscaledTime;

			if (InAppScript._inapp.openPortPurchase == false) {
				FullscreenBannerAdUpdate(fu_admax + 10, 1);
			}
			InAppScript._inapp.openPortPurchase = false;
		}
	}

	/*Add Full Screen Ad*/
	public void FullscreenBannerAdUpdate(int adco = 1, int mode = 0) {
		if (InAppScript._inapp.GetGamePay()) {
			return;
		}

		if (!MobileAds.mobile_ads.onLevelFullscreenBanner) {
			return;
		}

		if (MobileAds.mobile_ads.onCloseBanners) {
			return;
		}

		fu_adCounter += adco;
		if (fu_adCounter >= fu_admax) {
			fu_adCounter = 0;
			if (MobileAds.mobile_ads) {
				MobileAds.mobile_ads.FullscreenBannerAd(mode);
			}
		}
	}

	public void OnNativeClick() {
		MobileAds.mobile_ads.OnBannerClick();
	}
	public void OnNativeClick2() {
		MobileAds.mobile_ads.OnBannerClick2();
	}

	public void EscapeManager() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			GameObject escapeObj = null;

			// Escape closes the last opened window, runs its custom escape object if it has one,
			// ends the hidden-book mode for windows marked allClose, and plays the close sound.
			if (escapeList.Count > 0) {
				escapeObj = escapeList[escapeList.Count - 1];

				escapeList.Remove(escapeObj);
				escapeObj.SetActive(false);

				if (escapeObj.GetComponent<EscapeScipt>().customeEscape) {
					escapeObj.GetComponent<EscapeScipt>().customeEscape.SetActive(true);
				}

				if (escapeObj.GetComponent<EscapeScipt>().allClose == true) {
					if (openHiddenBookPanel == true) {
						openHiddenBookPanel = false;
					}
				}

				PlaySounds(GetComponent<AudioSource>(), chestButtonAudio);

				if (escapeObj.GetComponent<EscapeScipt>().adsSupport == true) {
					_interface.NamaBanner(false);
				}
			} else if (!openHiddenBookPanel) {
				// With no window open, the first Escape press calls ExitApplication; when
				// escapeKey is already set, the press closes the current message and clears the
				// flag instead.
				if (!escapeKey) {
					ExitApplication();
					return;
				}

				if (escapeKey) {
					escapeKey = false;

					MessageScript._message.CloseMessage();

					if (escapeObj && escapeObj.GetComponent<EscapeScipt>().adsSupport) {
						_interface.NamaBanner(false);
					}
					return;
				}
			}
		}
	}

	/// <summary>
	/// Copies the stored coin total into both the header text and the shop panel, so both are
	/// refreshed after every coin change.
	/// </summary>
	public void CoinsUpdate() {
		int coins = GameCenter.w_coins;
		coinsNumberText.text = coins.ToString();
		gameShopPanel.SetText(coins.ToString());
	}

	/// <summary>
	/// Maps word length to a separate number band that grows with length: a three-letter word gets
	/// 20001 to 29999 and a five-letter word 200001 to 299999, since the integer Range excludes its
	/// upper bound. Lengths outside 3 to 10 use 0 to 9999, like two-letter words.
	/// </summary>
	private int getRand(string wordCx) {
		int wordRand = UnityEngine.Random.Range(0, 10000);
		if (wordCx.Length == 2) {
			wordRand = UnityEngine.Random.Range(0, 10000);
		}

		if (wordCx.Length == 3) { 
			wordRand = UnityEngine.Random.Range(20001, 30000);
		}

		if (wordCx.Length == 4) {
			wordRand = UnityEngine.Random.Range(40001, 100000);
		}

		if (wordCx.Length == 5) {
			wordRand = UnityEngine.Random.Range(200001, 300000);
		}

		if (wordCx.Length == 6) {
			wordRand = UnityEngine.Random.Range(400001, 500000);
		}

		if (wordCx.Length == 7) {
			wordRand = UnityEngine.Random.Range(600001, 700000);
		}

		if (wordCx.Length == 8) {
			wordRand = UnityEngine.Random.Range(800001, 900000);
		}

		if (wordCx.Length == 9) {
			wordRand = UnityEngine.Random.Range(1000001, 1100000);
		}

		if (wordCx.Length == 10) {
			wordRand = UnityEngine.Random.Range(1200001, 1300000);
		}
		return wordRand;
	}

	public void LoadChallengeData() {
		// A missing record loads from the empty JSON object, which gives a default-initialised
		// store.
		string json = GameCenter.LoadGame("cht_name", "{ }");
		Debug.Log("Load Challenge: " + json);

		cht_store = JsonUtility.FromJson<chstore> (json);
		// The top-level fields are copied into the mst copy that the rest of the code works on;
		// SaveChallengeData copies them back the other way before serialising.
		cht_store.mst.id = cht_store.id;
		cht_store.mst.len = cht_store.len;
		cht_store.mst.points = cht_store.points;
		cht_store.mst.max_points = cht_store.max_points;
		cht_store.mst.specials = cht_store.specials;

		cht_store.Restart();
		// Restart runs before chapter and level are read, so they reflect the state it sets up.
		chapterNumber = cht_store.getChapter;
		levelNumber = cht_store.getLevel;
	}

	public void SaveChallengeData() {
		cht_store.id = cht_store.mst.id;
		cht_store.len = cht_store.mst.len;
		cht_store.points = cht_store.mst.points;
		cht_store.max_points = cht_store.mst.max_points;
		cht_store.specials = cht_store.mst.specials;

		string sr_store = JsonUtility.ToJson(cht_store);
		Debug.Log("Save Challenge: " + sr_store);
		GameCenter.SaveGame("cht_name", sr_store);
		cht_store.Restart();
	}

	public void StartChallengeAfterTutorial() {
		// Setting the tutorial step to -1 marks the tutorial as done; the clock paused by
		// SetupChallangeTimeDate restarts only after the delayed step message and sound.
		cht_tutorial_step = -1;
		CloseWindows(false);
		StartCoroutine(StartChallengeAfterTutorial_Dilay());
	}

	IEnumerator StartChallengeAfterTutorial_Dilay() {
		yield return new WaitForSeconds(0.6f);
		NewStepMessage("شروع نیمه اول");
		PlaySounds(GetAudioSource(), startChallengeAudio);
		yield return new WaitForSeconds(0.55f);
		chal_time.PauseTimer(false);
	}

	public void ChallengeTimerSetup() {
		if (!GameCenter.challengeTimer) {
			return;
		}

		askFriendsButton.SetActive(true);
		specialWordsButton.SetActive(true);
		SetupFreeHint();

		challengeWordsUI.gameObject.SetActive(true);
		Cht_SetupChallengeTime();
		StartCoroutine(SetupChallangeTimeDate());
	}

	/// <summary>
	/// Runs at most once per scene thanks to fixedChallengeTime. It creates the clock, draws it
	/// after one frame, then keeps it paused for 1.5 seconds; after that it resumes the clock, or
	/// shows tutorial panel 5 and sets openHiddenBookPanel while a tutorial step above zero is
	/// still pending.
	/// </summary>
	public IEnumerator SetupChallangeTimeDate() {
		if (fixedChallengeTime) {
			yield break;
		}
		fixedChallengeTime = true;
		chal_time = new chtime(max_challenge_timer, false);
		yield return new WaitForEndOfFrame();

		ChallengeTimerUpdate();

		chal_time.PauseTimer(true);
		yield return new WaitForSeconds(1.5f);

		if (cht_tutorial_step <= 0) {
			chal_time.PauseTimer(false);
		} else {
			openHiddenBookPanel = true;
			tutorialsPanel[5].SetActive(true);
		}
	}

	public void ChallengeTimerUpdate() {
		// The flag is checked first because chal_time does not exist until SetupChallangeTimeDate
		// has run.
		if (!fixedChallengeTime) {
			return;
		} else if (chal_time.timeout) {
			return;
		}

		chal_time.TextUpdate(challengeWordsUI.textUI, false);

		// After the timeout the early return above stops further updates, so Cht_Timeout is
		// started only once.
		if (chal_time.timeout) {
			StartCoroutine(Cht_Timeout());
		}
	}
}
