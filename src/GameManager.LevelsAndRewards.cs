/*
 * Runs the level-end and reward side of the word game: paid hints that reveal words, level
 * completion with rating and tutorial prompts, scene changes between pages and levels, chests, the
 * daily bonus and the hidden-word progress bar with its collectable reward. Coins are read from
 * and written to GameCenter.w_coins; AddCoins changes that balance at once and then animates the
 * on-screen counter up to it. Scene moves all go through the nextLevelStart guard, a page fade and
 * a delayed Invoke that reloads the current build index or loads the one before or after it.
 * Hidden-word progress is one persisted record under "hwc": finding a word advances it, filling it
 * sets "hwrew", and collecting resets it and moves it to the next tier.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;
using System.Globalization;

public partial class GameManager : MonoBehaviour {

    /// <summary>
    /// Spends hintCoins to reveal one word; with too few coins it opens the shop instead. Coins are
    /// taken only when a word was actually revealed (displayNext), and the balance is clamped at
    /// zero.
    /// </summary>
    public void DisplayAWord()
    {
        if (completedLevelNow) return;

        int helpCount = hintCoins;
        bool displayNext = false;
        AudioSource audioMain = coinsNumberText.gameObject.GetComponent<AudioSource>();

        if (GameCenter.w_coins < helpCount)
        {
            PlaySounds(audioMain, closeButtonSelectAudio);
            OpenShop();

            SendHint(true);
            return;
        }

        bool wordDisplayed = false;
        // In challenge mode only the first line that is unfinished, has its last word hidden and
        // allows challenge display is touched; the loop breaks after it whether or not the line
        // got completed.
        if (GameCenter.challengeTimer)
        {
            int lineWordCount = -1;

            for (int i = 0; i < allWordLines.Length; i++)
            {
                lineWordCount = allWordLines[i].totalWords.Length;
                bool lastWordDisplayed = allWordLines[i].totalWords[lineWordCount - 1].displayWord;
                if (!wordCompleted[i] && !lastWordDisplayed && allWordLines[i].canChallengeDisaplay)
                {
                    displayNext = allWordLines[i].SetDisplayConnectWord();
                    wordDisplayed = allWordLines[i].displayWordsCompleted;

                    // If this reveal finished the whole line, it is scored like a guessed word:
                    // written out, marked complete, counted, saved and given points.
                    if (wordDisplayed && !wordCompleted[i])
                    {
                        allWordLines[i].WriteLine();

                        wordCompleted[i] = true;
                        wordCounterCompleted++;

                        Debug.Log("***** ^_^ Awsome By Guess ^_^ *****");

                        CircleWordScript firstWord = circleWords[0].GetComponent<CircleWordScript>();
                        if (completedLevelNow)
                        {
                            PlaySounds(firstWord.audioFx, skillSelectAudio);
                        }
                        else
                        {
                            PlaySounds(firstWord.audioFx, guessSelectAudio);
                        }

                        SaveNormalWords(i);
                        AddPoints(i);
                        
                    }
                    break;
                }
            }
        }
        else
        {
            // Scans column by column: lineIndex sweeps every line, and wordIndex rises by one
            // after each full sweep. For lines of 3 and 2 words it checks word 0 of both lines,
            // then word 1 of both, then word 2 of the first, so early words of all lines are
            // revealed before later ones.
            int lineCount = allWordLines.Length;
            int lineIndex = -1;
            int wordIndex = 0;
            int counter = 0;
            while (!displayNext)
            {
                lineIndex++;
                if (lineIndex >= lineCount)
                {
                    lineIndex = 0;
                    wordIndex++;
                }

                if (wordIndex < allWordLines[lineIndex].totalWords.Length)
                {
                    if (!wordCompleted[lineIndex] && !allWordLines[lineIndex].totalWords[wordIndex].displayWord)
                    {
                        displayNext = allWordLines[lineIndex].SetDisplayConnectWord();
                        SaveGuessWord(lineIndex);
                        break;
                    }
                }
                // counter bounds the scan to allWordsNumber + 1 steps, so the loop ends when no
                // hidden word is left.
                counter++;
                if(counter > allWordsNumber)
                {
                    break;
                }
            }
        }
        if (displayNext)
        {
            int newCoins = GameCenter.w_coins;
            newCoins -= helpCount;
            if (newCoins <= 0) newCoins = 0;
            GameCenter.w_coins = newCoins;
            // The coin-loss sound is skipped when the reveal completed a line, since the guess
            // sound has already played.
            if (!wordDisplayed) PlaySounds(audioMain, lessCoinsAudio);


            // Total hints used is kept under "glvl" and sent as the "UseTips" tag.
            int useHintCounter = PlayerPrefs.GetInt("glvl", 0);
            useHintCounter++;
            PlayerPrefs.SetInt("glvl", useHintCounter);

            GameCenter.SendTag("UseTips", useHintCounter);

            if (GameCenter.challengeTimer)
            {
                mainAnswerChallengeHelpPanel.gameObject.SetActive(false);
                mainAnswerChallengeHelpPanel.eventHidden[0].SetActive(false);
            }

            send_hint_detail();

            SendHint(false);
        }
        else
        {
            PlaySounds(audioMain, faliedSelectAudio);
        }

        CoinsUpdate();
    }

    /// <summary>
    /// Waits until every line is complete (not in challenge mode), then shows the completion
    /// screen. chapID is 1 on the last level of a chapter when not replaying earlier levels, and 0
    /// otherwise; it picks the completion sprite and whether the level or chapter panel is shown.
    /// </summary>
    IEnumerator CheckingCompletedLevel()
    {
        if (GameCenter.challengeTimer) yield break;

        if (wordCounterCompleted < wordCompleted.Length) yield break;

        completedLevelNow = true;

        int chapID = 0;
        if (mainLevelNumber >= chapterWords.levels.Length && !previousLevels)
        {
            chapID = 1;
        }

        if(chapID == 0)
        {
            StartCoroutine(FinishNativeBanner());
        }

        yield return new WaitForSeconds(1.75f);

        // The rating panel appears only at chapter ends and only while "rateOk" is not set.
        // Threshold "rateN" starts at 2: finishing chapter 2 shows it and raises the threshold to
        // 3, so later chapters show it again until "rateOk" is set.
        int rateOk = PlayerPrefs.GetInt("rateOk", 0);
        if(rateOk <= 0 && chapID > 0)
        {
            int rateLevel = PlayerPrefs.GetInt("rateN", 2);
            Debug.Log("Rate Level: " + rateLevel);
            if (chapterNumber >= rateLevel)
            {
                gameRatePanel.SetActive(true);
                rateLevel++;
                waitingForRating = true;
            }
            PlayerPrefs.SetInt("rateN", rateLevel);
        }

        if(fakeLevel <= 2 && !previousLevels)
        {
            PlayerPrefs.SetInt("tut", 1);
        }

        // Blocks the completion panel until waitingForRating is cleared, so it never opens over
        // the rating panel.
        while (waitingForRating)
        {
            yield return new WaitForEndOfFrame();
        }

        completedImage.sprite = completedType[chapID];

        if (chapID <= 0)
        {
            levelCompletedButton.SetActive(true);
            chapterCompletedPanel.SetActive(false);
        }
        else
        {
            levelCompletedButton.SetActive(false);
            chapterCompletedPanel.SetActive(true);
        
            if(chapterNumber == 1)Invoke("TutorialOpenChest", 0.5f);
        }

        completedPanel.SetActive(true);

        PlaySounds(completedAudio, victorySelectAudio);

        // Runs last, after the panel is visible, so saved progress moves to the next level only
        // once completion is shown.
        NextLevelUpdate();
    }

    /// <summary>
    /// Deletes the saved per-level keys for the finished level and "stRand", plus "fcx" when it
    /// matches this fakeLevel, before SaveNextLevels records the new position.
    /// </summary>
    void NextLevelUpdate()
    {
        GameCenter.DeleteKey("fnw" + fakeLevel);
        GameCenter.DeleteKey("gwn" + chapterNumber + "_" + levelNumber);

        PlayerPrefs.DeleteKey("stRand");

        int fakeCheck = PlayerPrefs.GetInt("fcx", -1);
        if (fakeLevel == fakeCheck && fakeCheck > 0)
        {
            PlayerPrefs.DeleteKey("fcx");
        }

        SaveNextLevels();
    }

    /// <summary>
    /// For paying players it just hides the native ad root. Otherwise it drops the current native
    /// ad, requests a new one and refreshes the ad view about once a second whenever one is loaded,
    /// until the coroutine is stopped or its object is destroyed.
    /// </summary>
    IEnumerator FinishNativeBanner()
    {
        if (InAppScript._inapp.GetGamePay())
        {
            if (naitveAdsPanelRoot) naitveAdsPanelRoot.SetActive(false);
            yield break;
        }

        yield return new WaitForSeconds(0.56f);

        bool stopRefreshing = false;

        nativeBannerLoad = false;

        MobileAds.nativeAd = null;
        LoadNativeAds();

        MobileAds.mobile_ads.SetupNativeBanner(false);
        MobileAds.mobile_ads.requestNativeBannerAd();

        while (!stopRefreshing)
        {
            if (MobileAds.nativeAd != null)
            {
                AdsUpdate();

                yield return new WaitForSeconds(1f);
            }

            yield return new WaitForEndOfFrame();
        }
    }

    void TutorialOpenChest()
    {
        tutorialOpenChest.SetActive(true);
    }

    bool redWord = false;
    public void NextLevelAndShared()
    {
        sharingNextLevel = true;
        StartCoroutine(NextLevelAndSharedLerp());
    }

    /// <summary>
    /// Starts the share, waits 1.1 seconds so it can open, then moves on to the next level and
    /// clears the sharing flag.
    /// </summary>
    IEnumerator NextLevelAndSharedLerp()
    {
        GameShared._gameshared.ShareGameFull_Chapter();
        yield return new WaitForSeconds(1.1f);
        NextMainLevels();
        sharingNextLevel = false;
    }

    /// <summary>
    /// nextLevelStart makes repeated taps a no-op until the scene changes. If the saved current
    /// chapter does not exist the previous scene is loaded instead of reloading this one for the
    /// next level.
    /// </summary>
    public void NextMainLevels()
    {
        if (nextLevelStart) return;

        nextLevelStart = true;
        openHiddenBookPanel = true;
        if (StartupGame._startupGame)
        {
            StartupGame._startupGame.FadePage(true);
        }

        store pStore = LoadJsonLevels();
        if (!GetChapterExist(pStore.curCh))
        {
            Invoke("PreviousPageLerp", 0.75f);
            newLevelInWay = true;
            return;
        }

        Invoke("NextLevelLerp", 0.75f);

        // The fullscreen ad check is made only on the normal next-level path.
        FullscreenBannerAdUpdate(1, 0);
    }

    /// <summary>
    /// Reloads the active scene; the next level comes from the saved progress read on load.
    /// </summary>
    void NextLevelLerp()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex, LoadSceneMode.Single);
    }

    /// <summary>
    /// The update prompt is shown at most once, since NewUpdatePush sets cancelUpdate; the next
    /// StartGame call then goes on normally.
    /// </summary>
    public void StartGame()
    {
        if(GameCenter.push_new_update && !cancelUpdate)
        {
            NewUpdatePush();
            return;
        }

        StartGame_Push();        
    }

    public void NewUpdatePush()
    {
        msgClass update_m = new msgClass();
        update_m.message_id = "StartGame_Update";
        update_m.title_text = "بروز رسانی جدید!";
        update_m.ok_button_text = "بله";
        update_m.cancel_button_text = "خیر";
        update_m.description_text = "نسخه جدید بازی با مراحل بیشتر عرضه شده\n آیا بروز می کنید؟";

        MessageScript._message.ShowNewMessage(update_m);

        cancelUpdate = true;
    }

    /// <summary>
    /// With no saved current chapter it opens the chapter screen; otherwise it moves on to the next
    /// scene.
    /// </summary>
    void StartGame_Push()
    {
        store pStore = LoadJsonLevels();
        if (!GetChapterExist(pStore.curCh))
        {
            ChapterManager();
            return;
        }

        NextPage();
    }

    public void NextPage()
    {
        if (nextLevelStart) return;

        nextLevelStart = true;
        openHiddenBookPanel = true;
        if (StartupGame._startupGame)
        {
            StartupGame._startupGame.FadePage(true);
        }
        if(clickOff) clickOff.SetActive(true);
        Invoke("NextPageLerp", 0.75f);
    }

    /// <summary>
    /// Coroutine version of the page change: it waits one second before fading, then loads the next
    /// scene when m_menu is true or reloads this one when false. If a change has already started it
    /// only waits one frame.
    /// </summary>
    public IEnumerator NextPage(bool m_menu)
    {
        if (!nextLevelStart)
        {
            nextLevelStart = true;
            openHiddenBookPanel = true;

            if (clickOff) clickOff.SetActive(true);

            yield return new WaitForSeconds(1f);
            if (StartupGame._startupGame)
            {
                StartupGame._startupGame.FadePage(true);
            }
            if (m_menu)
            {
                Invoke("NextPageLerp", 0.75f);
            }
            else
            {
                Invoke("NextLevelLerp", 0.75f);
            }
        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Scene order matters: the next page is the scene at the build index after this one.
    /// </summary>
    void NextPageLerp()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1, LoadSceneMode.Single);
    }

    public void PreviousPage()
    {
        if (nextLevelStart) return;

        nextLevelStart = true;
        openHiddenBookPanel = true;
        if (StartupGame._startupGame)
        {
            StartupGame._startupGame.FadePage(true);
        }
        Invoke("PreviousPageLerp", 0.75f);
    }


    void PreviousPageLerp()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex - 1, LoadSceneMode.Single);
    }

    public void OpenPackegesGift()
    {
    }

    /// <summary>
    /// Loads the previous build index asynchronously and without the nextLevelStart guard or fade.
    /// </summary>
    public void GoToMenu()
    {
        SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex - 1, LoadSceneMode.Single);
    }

    /// <summary>
    /// Plays the chest open animation; OpenChest waits 1.75 seconds for it before granting coins
    /// and hiding the chest.
    /// </summary>
    public void OpenRandomChest(GameObject mainChest)
    {
        AudioSource mainAudio = coinsNumberText.gameObject.GetComponent<AudioSource>();
        PlaySounds(mainAudio, chestButtonAudio);

        Animator anim = mainChest.GetComponent<Animator>();
        anim.CrossFade("OpenBox", 0.1f, 0, 0);

        StartCoroutine(OpenChest(mainChest));
    }

    /// <summary>
    /// Grants the coins at once without the open animation; the chest stays visible and
    /// chapterCompletedReward is not set.
    /// </summary>
    public void OpenRandomChestFast(GameObject mainChest)
    {
        AudioSource mainAudio = coinsNumberText.gameObject.GetComponent<AudioSource>();
        PlaySounds(mainAudio, chestButtonAudio);

        mainChestOpen.transform.position = mainChest.transform.position;
        // Turning the open effect off and on restarts it even if it was still active from an
        // earlier chest.
        mainChestOpen.SetActive(false);
        mainChestOpen.SetActive(true);
        int rndCoins = addRandomCoins();
        StartCoroutine(AddCoins(rndCoins, mainChestOpen.transform.position, new Vector3(1f, 1f, 1f), true));
    }

    IEnumerator OpenChest(GameObject mainChest)
    {
        yield return new WaitForSeconds(1.75f);
        mainChest.SetActive(false);

        mainChestOpen.transform.position = mainChest.transform.position;
        mainChestOpen.SetActive(false);
        mainChestOpen.SetActive(true);
        int aCoins = addRandomCoins();

        StartCoroutine(AddCoins(aCoins, mainChestOpen.transform.position, new Vector3(1f, 1f, 1f), true));
        chapterCompletedReward.text = "+" + aCoins;
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so the base is 10–14 and percent is 1–99.
    /// Bands: 1–29 keep 10–14, 30–34 give 30–54, 35–59 give 20–24, 60–69 give 25–29, 70–71 give
    /// 40–104, 72–74 give 25–39, 75–99 give 15–19. The bands do not overlap, so at most one
    /// override applies.
    /// </summary>
    public int addRandomCoins()
    {
        int newCoins = UnityEngine.Random.Range(10, 15);

        int percent = UnityEngine.Random.Range(1, 100);
        if (percent >= 30 && percent < 35)
        {
            newCoins = UnityEngine.Random.Range(30, 55);

        }
        if (percent >= 35 && percent < 60)
        {
            newCoins = UnityEngine.Random.Range(20, 25);

        }
        if (percent >= 60 && percent < 70)
        {
            newCoins = UnityEngine.Random.Range(25, 30);

        }
        if (percent >= 70 && percent < 72)
        {
            newCoins = UnityEngine.Random.Range(40, 105);

        }
        if (percent >= 72 && percent < 75)
        {
            newCoins = UnityEngine.Random.Range(25, 40);

        }
        if (percent >= 75)
        {
            newCoins = UnityEngine.Random.Range(15, 20);

        }

        return newCoins;
    }

    public IEnumerator AddCoins(int aCoins, Vector3 newVec, Vector3 iconScale, bool addFake)
    {
        // Only one coin animation runs at a time; a call made while another is running only adds
        // its coins, which the running one shows when it ends.
        if (pauseToAddCoins) { GameCenter.w_coins += aCoins; yield break; }
        pauseToAddCoins = true;

        // oldCoins is read before the balance is raised, so the counter can count up from the old
        // value while the saved balance already holds the new one.
        int oldCoins = GameCenter.w_coins;

        GameCenter.w_coins += aCoins;
        
        AudioSource coinsAudio = null;
        // When the main coin display is hidden the fake coin counter is always used, whatever
        // addFake was passed.
        if (coinsMain.activeSelf)
        {
            coinsAudio = coinsNumberText.gameObject.GetComponent<AudioSource>();
        }
        else
        {
            addFake = true;
            coinsAudio = coinsFake.textUI.gameObject.GetComponent<AudioSource>();
        }

        addCoinsEffect.transform.position = newVec;
        addCoinsEffect.orginalUI.transform.localScale = iconScale;
        addCoinsEffect.gameObject.SetActive(true);

        Animator anim = addCoinsEffect.gameObject.GetComponent<Animator>();
        // Turning the animator off and on restarts its pop-in from the start; it is turned off
        // again before the flight so it does not fight the MoveTowards movement.
        anim.enabled = false;
        anim.enabled = true;

        if (addFake)
        {
            coinsFake.gameObject.SetActive(false);
            coinsFake.gameObject.SetActive(true);
            coinsFake.SetText("" + oldCoins);
        }

        PlaySounds(coinsAudio, collectCoinsAudio);

        addCoinsEffect.SetText("+" + aCoins);

        yield return new WaitForSeconds(0.75f);

        bool countingDone = false;
        bool reachedCounter = false;
        int countedCoins = 0;

        anim.enabled = false;

        while (!countingDone)
        {
            // The icon flies to the coin counter at 70 units per second; within 0.25 units it is
            // hidden and the arrival effect plays once.
            addCoinsEffect.transform.position = Vector3.MoveTowards(addCoinsEffect.transform.position, coinsNumberText.transform.position, 70 * Time.deltaTime);

            float dist = Vector3.Distance(addCoinsEffect.transform.position, coinsNumberText.transform.position);

            if (dist < 0.25f && !reachedCounter)
            {
                addCoinsEffect.gameObject.SetActive(false);
                if (addFake)
                {
                    coinsFake.eventShow[0].gameObject.SetActive(true);
                    coinsFake.eventShow[0].GetComponent<ParticleSystem>().Play(true);
                }
                else
                {
                    coinsNumberEffect.gameObject.SetActive(true);
                    coinsNumberEffect.Play(true);
                }

                reachedCounter = true;
                PlaySounds(coinsAudio, addCoinsAudio);
            }

            if (reachedCounter)
            {
                // Counts up in steps of 1 + aCoins/20 per frame. For 45 coins the step is 3, so
                // counting takes 15 frames; for 10 coins the step is 1. The loop ends once the
                // count reaches or passes aCoins.
                countedCoins += (1 + (aCoins / 20));

                coinsNumberText.text = "" + (oldCoins + countedCoins);
                if (addFake)
                {
                    coinsFake.SetText("" + (oldCoins + countedCoins));
                }

                if (countedCoins >= aCoins) countingDone = true;
            }

            yield return new WaitForEndOfFrame();
        }
        // The final display is taken from the stored balance, so coins added meanwhile by calls
        // that were turned away are shown too.
        int totalCoins = GameCenter.w_coins;
        if (addFake)
        {
            coinsFake.SetText("" + totalCoins);
        }

        CoinsUpdate();
        pauseToAddCoins = false;

        GameCenter.SendTag("Coins", totalCoins);
    }

    /// <summary>
    /// An empty string gives default(DateTime). A string that does not parse is logged and also
    /// gives default(DateTime), because dtSave starts as new DateTime(). Parsing uses the invariant
    /// culture to match how the dates are saved.
    /// </summary>
    public static DateTime StringToDateTime(string lastTime)
    {
        System.DateTime dtSave = new System.DateTime();
        try
        {
            if (lastTime == string.Empty || lastTime == String.Empty) return default(DateTime);

            dtSave = DateTime.Parse(lastTime, CultureInfo.InvariantCulture);

        }
        catch (Exception e)
        {
            Debug.Log("//////////////////// ERROR /////////////// " + lastTime + " \n" + e.Message);
        }

        return dtSave;
    }

    /// <summary>
    /// New players are skipped: while the saved last chapter is 2 or lower and fakeLevel is below
    /// 8, no bonus opens and it goes straight to RewardForUpdate.
    /// </summary>
    public IEnumerator DailyBonusStartup()
    {
        pauseToOpenNewWindows = true;
        openDailyBonus = true;

        yield return new WaitForSeconds(0.4f);
        store nStore = LoadJsonLevels();
        if(nStore.lastCh <= 2 && fakeLevel < 8)
        {
            pauseToOpenNewWindows = false;
            openDailyBonus = false;
            RewardForUpdate();
            yield break;
        }

        // "dtr" holds the time the next bonus becomes available. When it is missing, the current
        // time is used, which is not after Now, so a first check is not blocked. A value that
        // fails to parse becomes the earliest DateTime, which also lets the bonus open.
        string loadDate = GameCenter.LoadGame("dtr", DateTime.Now.ToString(CultureInfo.InvariantCulture));
        System.DateTime dtSave = StringToDateTime(loadDate);
        int actDate = System.DateTime.Compare(System.DateTime.Now, dtSave);
        Debug.Log("DateTime Compare: " + actDate);
        Debug.Log(System.DateTime.Now + " , " + dtSave);

        pauseToOpenNewWindows = false;
        // Now at or before the saved time means today's bonus was already taken, unless fastChance
        // forces a new one.
        if (actDate <= 0 && !fastChance)
        {
            openDailyBonus = false;
            RewardForUpdate();
            yield break;
        }

        pauseToOpenNewWindows = true;

        AudioSource dailyB = dailyBonusPanel.gameObject.GetComponent<AudioSource>();

        dailyBonusPanel.gameObject.SetActive(true);
        openHiddenBookPanel = true;
    }

    /// <summary>
    /// Opens the bonus panel directly. fastChance makes DailyBonusUpdateDelay skip the date save,
    /// the counter, the notification and the tag, so the normal daily schedule is not changed.
    /// </summary>
    public void FastNewChance()
    {
        fastChance = true;
        dailyBonusPanel.gameObject.SetActive(true);
        openHiddenBookPanel = true;
    }

    public void DailyBonusUpdate(GameObject mainChest)
    {
        AudioSource mainAudio = mainChest.GetComponent<AudioSource>();
        PlaySounds(mainAudio, chestButtonAudio);

        mainAudio = dailyBonusPanel.orginalUI.gameObject.GetComponent<AudioSource>();
        PlaySounds(mainAudio, pointRewardAudio);

        dailyBonusPanel.eventShow[1].SetActive(false);

        Animator anim = mainChest.GetComponent<Animator>();
        anim.CrossFade("OpenBox", 0.1f, 0, 0);

        dailyBonusPanel.warningUI.gameObject.SetActive(true);

        StartCoroutine(DailyBonusUpdateDelay(mainChest));
    }

    /// <summary>
    /// After the open animation it grants random coins at the chest position. For a normal bonus it
    /// sets the next bonus to exactly one day from now, resets "dvt", raises the "dbc" count and
    /// schedules a local notification for that time. The flags are then cleared in stages so no
    /// other window opens while the coins are still animating.
    /// </summary>
    IEnumerator DailyBonusUpdateDelay(GameObject mainChest)
    {

        yield return new WaitForSeconds(1.5f);
        mainChest.SetActive(false);

        dailyBonusPanel.eventShow[0].transform.position = mainChest.transform.position;
        dailyBonusPanel.eventShow[0].SetActive(true);

        StartCoroutine(AddCoins(addRandomCoins(), dailyBonusPanel.eventShow[0].transform.position, new Vector3(1f, 1f, 1f), true));

        int db_count = 0;
        if (!fastChance)
        {
            DateTime nextDaily = System.DateTime.Now.AddDays(1);

            GameCenter.SaveGame("dtr", nextDaily.ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.SetInt("dvt", 0);

            db_count = PlayerPrefs.GetInt("dbc", 0);
            db_count++;
            PlayerPrefs.SetInt("dbc", db_count);

            string db_start = "🎁 جایزه امروز را از دست نده!";

            if(GameControllerExample._notification)
            GameControllerExample._notification.SendLocalNotification(db_start, nextDaily, string.Empty, string.Empty);
        }

        yield return new WaitForSeconds(1.0f);
        pauseToOpenNewWindows = false;
        openDailyBonus = false;

        yield return new WaitForSeconds(1.5f);
        openHiddenBookPanel = false;

        if(!fastChance)GameCenter.SendTag("DailyBonus", db_count);

        RewardForUpdate();
    }

    void LoadHiddenWordsFinding()
    {
        Debug.Log("Loading Hidden Words.");
    }

    void SaveHiddenWordsFinding(int id)
    {
    }

    /// <summary>
    /// Rebuilds the found-word list from hiddenWordAdd. Ids beyond the level's hidden words are
    /// removed, and i is stepped back so the entry shifted into that slot is not skipped.
    /// </summary>
    void DisplayFindingWords()
    {
        if (GameCenter.challengeTimer) return;

        LoadHiddenWordsFinding();

        int maxLen = hiddenWordCompleted.Length - 1;
        for (int i = 0; i < hiddenWordAdd.Count; i++)
        {
            int wordAID = hiddenWordAdd[i];
            if (wordAID > maxLen)
            {
                Debug.Log("+++ Hidden Word is not found: " + wordAID);
                hiddenWordAdd.RemoveAt(i);
                i--;
                continue;
            }

            string addWord = chapterWords.levels[levelNumber - 1].hiddenWord[wordAID];

            AddNewFindingWords(addWord, wordAID);

            hiddenWordCompleted[wordAID] = true;
        }
    }

    /// <summary>
    /// Clones the template entry into the list container and resets its scale and position, which
    /// SetParent may otherwise change. Once the number of found ids reaches the number of hidden
    /// words, the completion marker is shown.
    /// </summary>
    void AddNewFindingWords(string hWord, int wordID)
    {
        findingWordsPanel.SetText(hWord);

        GameObject newWord = Instantiate(findingWordsPanel.orginalUI.gameObject);
        newWord.SetActive(true);
        newWord.name = "WordFinding_" + wordID;

        newWord.GetComponent<RectTransform>().SetParent(findingWordsPanel.eventHidden[0].transform);
        newWord.transform.localScale = Vector3.one;
        newWord.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, 0f, 0f);


        findingWordsPanel.eventShow[1].SetActive(false);

        if (hiddenWordAdd.Count >= hiddenWordCompleted.Length)
        {

            findingWordsPanel.eventShow[0].SetActive(true);
        }
    }

    public void HiddenWordsUpdate(string hWord, int wordID)
    {
        StartCoroutine(HiddenWordsUpdateLerp(hWord, WriteWordRoot.transform.position));

        SaveHiddenWordsFinding(wordID);
    }

    /// <summary>
    /// Progress is advanced by AddHiddenWords before the flight, so rewardReady already tells
    /// whether this word filled the bar. The add sound plays only when it did not, and the reward
    /// sound at the end only when it did.
    /// </summary>
    IEnumerator HiddenWordsUpdateLerp(string hWord, Vector3 newVec)
    {
        yield return new WaitForEndOfFrame();

        AudioSource coinsAudio = coinsNumberText.gameObject.GetComponent<AudioSource>();

        PlaySounds(coinsAudio, hiddenBookAudio);

        GameObject addHWord = hiddenWordsUI.eventShow[0];
        addHWord.transform.position = newVec;
        addHWord.SetActive(true);

        Animator anim = addHWord.gameObject.GetComponent<Animator>();
        anim.enabled = false;
        anim.enabled = true;

        bool wordDelivered = false;
        bool wordArrived = false;

        bool rewardReady = AddHiddenWords();
        beltanix.Vector2 neHedden = hiddenWordLevel;

        anim.enabled = false;

        while (!wordDelivered)
        {
            addHWord.transform.position = Vector3.MoveTowards(addHWord.transform.position, hiddenWordsUI.orginalUI.transform.position, 30 * Time.deltaTime);

            float dist = Vector3.Distance(addHWord.transform.position, coinsNumberText.transform.position);

            // Once within 9 units the flying word is hidden and, on the same pass, the book icon
            // is pulsed and its text set, so the loop ends on the frame after arrival.
            if (dist < 9f && !wordArrived)
            {
                addHWord.SetActive(false);

                wordArrived = true;
                if (!rewardReady) PlaySounds(hiddenWordsUI.gameObject.GetComponent<AudioSource>(), addToBookAudio);
            }

            if (wordArrived)
            {
                wordDelivered = true;
                hiddenWordsUI.eventShow[1].SetActive(false);
                hiddenWordsUI.eventShow[1].SetActive(true);
                hiddenWordsUI.eventShow[2].SetActive(true);

                hiddenWordsUI.SetMainText(hWord);
            }

            yield return new WaitForEndOfFrame();
        }

        if (rewardReady) PlaySounds(coinsAudio, fullHideenWordsAudio);

        StartCoroutine(HiddenWordUpdate());
    }

    /// <summary>
    /// Adds one to both a and c and keeps b. When a reaches the current value for tier max(1, b),
    /// "hwrew" is set to 1 so the collect button appears, and that state persists across sessions.
    /// </summary>
    public bool AddHiddenWords()
    {
        bool newRew = false;

        beltanix.Vector2 hiddenv = hiddenWordLevel;
        int wLevel = hiddenv.b;

        beltanix.Upgrade hwUpper = GetUpgradeID(Mathf.Max(1, hiddenv.b));

        hiddenv.a++;
        hiddenv.c++;

        if (hiddenv.a >= hwUpper.current)
        {
            newRew = true;
            PlayerPrefs.SetInt("hwrew", 1);
        }

        // The property getter returns a fresh parsed record on each read, so changes persist only
        // through this assignment.
        hiddenWordLevel = hiddenv;

        GameCenter.SendTag("WordLevel", hiddenv.b);
        GameCenter.SendTag("WordFinder", hiddenv.c);

        return newRew;
    }

    /// <summary>
    /// Swaps between progress view and collect view: rew shows the collect button and reward items
    /// and hides the plain counter.
    /// </summary>
    void CollectRewardUpdate(bool rew)
    {
        hiddenWordsUI.orginalUI.gameObject.SetActive(!rew);
        hiddenWordsUI.buttonItem.gameObject.SetActive(rew);

        hiddenWordsPanel.eventShow[0].SetActive(!rew);
        hiddenWordsPanel.eventShow[1].SetActive(rew);
        hiddenWordsPanel.eventShow[2].SetActive(rew);
    }

    /// <summary>
    /// Redraws the bar from the stored record. The tier is at least 1 and its size is tier × 5; for
    /// a = 7, b = 2 the size is 10, so the text is 7/10, the slider 70 and the fill 0.7. When
    /// addCoins is set, the reward text is replaced only after the reward pulse is replayed.
    /// </summary>
    public IEnumerator HiddenWordUpdate(bool addCoins = false)
    {
        beltanix.Vector2 hwNumber = hiddenWordLevel;

        int hwRew = PlayerPrefs.GetInt("hwrew", 0);
        bool act = false;
        hwNumber.b = Mathf.Max(1, hwNumber.b);

        int maxH = Mathf.Max(5, hwNumber.b * 5);

        hiddenWordsUI.SetText(hwNumber.a + "/" + maxH);
        hiddenWordsPanel.SetText(hwNumber.a + "/" + maxH);

        int rewNum = GetCollectReward(hwNumber.b);

        Debug.Log(hwRew);
        if (!addCoins)
        {
            hiddenWordsPanel.SetMainText("+" + rewNum);
        }

        int rewNum2 = GetShareCollectReward(rewNum);
        hiddenWordsPanel.SetMainText2("+" + rewNum2);

        float fillA = (float)hwNumber.a / maxH;

        hiddenWordsUI.progressSliderUI.value = fillA * 100;
        hiddenWordsPanel.progressUI.fillAmount = fillA;

        yield return new WaitForEndOfFrame();


        if (hwRew > 0)
        {
            act = true;
        }

        CollectRewardUpdate(act);

        if (addCoins)
        {
            hiddenWordsPanel.eventHidden[0].SetActive(false);
            yield return new WaitForSeconds(1.25f);

            hiddenWordsPanel.eventHidden[0].GetComponent<Animator>().enabled = true;
            hiddenWordsPanel.eventHidden[0].SetActive(true);

            hiddenWordsPanel.SetMainText("+" + rewNum);
            yield return new WaitForSeconds(1.25f);

            hiddenWordsPanel.eventHidden[0].GetComponent<Animator>().enabled = false;
        }
        
        Debug.Log("Hidden Word: " + hwNumber.a + " , " + hwNumber.b + " , " + hwNumber.c);
    }

    public void CollectReward(bool byShare)
    {
        openCollect = true;
        StartCoroutine(CollectRewardLerp(byShare));
    }

    /// <summary>
    /// When sharing, it waits 1.1 seconds for the share to open and adds the share bonus on top of
    /// the base reward. For tier 3 that is 25 + 11 = 36 coins.
    /// </summary>
    IEnumerator CollectRewardLerp(bool byShare)
    {
        if (byShare)
        {
            GameShared._gameshared.ShareGameFull_Reward();

            yield return new WaitForSeconds(1.1f);
        }

        int rewNum = GetCollectReward();

        /// Add Coins
        Vector3 addPos = hiddenWordsPanel.eventHidden[0].transform.position + new Vector3(1.5f, 0, 0);

        if (byShare)
        {
            rewNum += GetShareCollectReward(rewNum);
            StartCoroutine(AddCoins(rewNum, addPos, new Vector3(1.45f, 1.45f, 1.45f), true));
        }
        else
        {
            StartCoroutine(AddCoins(rewNum, addPos, new Vector3(1.45f, 1.45f, 1.45f), true));
        }

        /// Update Bar
        beltanix.Vector2 hwNumber = hiddenWordLevel;
        int maxH = Mathf.Max(5, hwNumber.b * 5);

        int newStore = 0;

        // Progress above the tier size carries over and anything else resets to zero: a = 12 with
        // b = 2 (size 10) becomes a = 2, b = 3, and a = 8 becomes 0.
        if (hwNumber.a > maxH) newStore = hwNumber.a - maxH;

        hwNumber.a = newStore;
        hwNumber.b++;
        hiddenWordLevel = hwNumber;

        Debug.Log("Collect Your Reward is " + rewNum);

        PlayerPrefs.SetInt("hwrew", 0);

        StartCoroutine(HiddenWordUpdate(true));
        yield return new WaitForEndOfFrame();

        openCollect = false;
    }

    /// <summary>
    /// Same formula as GetCollectReward(int) applied to the stored tier.
    /// </summary>
    public int GetCollectReward()
    {
        int rewNum = 0;

        beltanix.Vector2 hwNumber = hiddenWordLevel;

        hwNumber.b = Mathf.Max(1, hwNumber.b);

        if (hwNumber.b > 1)
        {
            rewNum = hwNumber.b * 4 + 15;
        }
        else
        {
            rewNum = 10;
        }

        rewNum = (rewNum / 5) * 5;

        return rewNum;
    }

    /// <summary>
    /// Tier 1 (or lower) pays 10. Higher tiers pay tier × 4 + 15, rounded down to a multiple of 5:
    /// tier 3 gives 27 → 25 and tier 5 gives 35.
    /// </summary>
    public int GetCollectReward(int levelID)
    {
        int rewNum = 0;

        levelID = Mathf.Max(1, levelID);

        if(levelID > 1)
        {
            rewNum = levelID * 4 + 15;
        }
        else
        {
            rewNum = 10;
        }

        rewNum = (rewNum / 5) * 5;

        return rewNum;
    }

    /// <summary>
    /// 45% of the reward, truncated, with at least 7: 25 gives 11, and 10 gives 4, which is raised
    /// to 7.
    /// </summary>
    public int GetShareCollectReward(int coins)
    {
        return Mathf.Max(7, (int)(coins * 0.45f));
    }

    void HiddenWordsManager()
    {
    }

    /// <summary>
    /// For id n it passes 5n and 5n(n+1)/2 to the Upgrade constructor: for n = 3 these are 15 and
    /// 30.
    /// </summary>
    beltanix.Upgrade GetUpgradeID(int upgradeID)
    {
        int formulaCo = ((5 * (upgradeID + 1)) * upgradeID) / 2;
        int formulaCa = (5 * upgradeID);

        beltanix.Upgrade up = new beltanix.Upgrade(formulaCa, formulaCo);

        return up;
    }

    /// <summary>
    /// Stored as JSON under "hwc", with a zero record as the default. The shown code uses a for
    /// progress in the current tier, b for the tier and c for the total words found.
    /// </summary>
    public beltanix.Vector2 hiddenWordLevel
    {
        get
        {
            string hiddensave = GameCenter.LoadGame("hwc", JsonUtility.ToJson(new beltanix.Vector2(0, 0)));

            beltanix.Vector2 hlevel = JsonUtility.FromJson<beltanix.Vector2>(hiddensave);

            return hlevel;
        }
        set
        {
            GameCenter.SaveGame("hwc", JsonUtility.ToJson(value));
        }
    }

    /// <summary>
    /// Opening the book only sets the flag and plays the book sound; closing it clears the flag and
    /// plays the chest button sound.
    /// </summary>
    public void OpenHiddenWords(bool openBook)
    {
        openHiddenBookPanel = openBook;
        if(openBook)
        {
            PlaySounds(GetComponent<AudioSource>(), openBookAudio);
            return;
        }

        AudioSource mainAudio = coinsNumberText.gameObject.GetComponent<AudioSource>();
        PlaySounds(mainAudio, chestButtonAudio);
    }
}
