/*
 * Builds and drives the menu side of the game: the chapter and level pickers, level-progress
 * saving, sound settings, the shop and price tables, quit and message dialogs, and daily-challenge
 * setup. Progress is one JSON record under the "gjs" key. LoadJsonLevels reads it, and SaveLevels
 * and SaveNextLevels rewrite it unless a challenge timer is running. ChapterManagerLerp packs
 * chapter data into each item's advID. OpenChapter reads that and packs per-level data, which
 * StartNewLevel then saves. The pauseToOpenNewWindows flag works as a lock:
 * Menu_SetupDailyChallenge waits on it, and CloseWindows(false) or the end of that setup clears
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public partial class GameManager : MonoBehaviour
{
    public void OpenHiddenWords()
    {
        PlaySounds(GetComponent<AudioSource>(), openBookAudio);
    }

    public void CloseWindows()
    {
        PlaySounds(GetComponent<AudioSource>(), chestButtonAudio);
    }

    /// <summary>
    /// With openBook false, this also clears pauseToOpenNewWindows, which lets a waiting
    /// Menu_SetupDailyChallenge stop spinning and take the flag itself.
    /// </summary>
    public void CloseWindows(bool openBook)
    {
        openHiddenBookPanel = openBook;
        if (!openBook)
        {
            pauseToOpenNewWindows = false;
        }
        PlaySounds(GetComponent<AudioSource>(), chestButtonAudio);
    }

    public void OpenApp()
    {
        RateGame.AndroidClass.LaunchApp();
    }

    public void OpenAppCounter()
    {
        RateGame.AndroidClass.LaunchApp();
    }

    /// <summary>
    /// rateWaite blocks repeat taps until the coroutine below finishes, so a double tap cannot
    /// launch the comments page twice.
    /// </summary>
    public void RateTheGame(bool rateBool)
    {
        if (rateWaite)
        {
            return;
        }
        rateWaite = true;
        StartCoroutine(RateTheGameLerp(rateBool));
    }

    /// <summary>
    /// Waits one frame before acting. When the player agreed to rate, it opens the comments page,
    /// stores "rateOk" = 1 and waits half a second; a decline skips all of that. In both cases it
    /// then hides the rate panel and clears the flags.
    /// </summary>
    IEnumerator RateTheGameLerp(bool rateBool)
    {
        yield return new WaitForEndOfFrame();
        if (rateBool)
        {
            RateGame.AndroidClass.LaunchComments();
            PlayerPrefs.SetInt("rateOk", 1);
            yield return new WaitForSeconds(.5f);
        }
        waitingForRating = false;
        gameRatePanel.SetActive(false);
        openHiddenBookPanel = false;
        CloseWindows();
        rateWaite = false;
    }

    /// <summary>
    /// Setting displayChapters before leaving keeps Menu_SetupDailyChallenge from opening the daily
    /// challenge on its own.
    /// </summary>
    public void GoToChapterMenu()
    {
        displayChapters = true;
        PreviousPage();
    }

    public void ChapterManager()
    {
        displayChapters = false;
        StartCoroutine(ChapterManagerLerp());
    }

    /// <summary>
    /// Builds the chapter list only once, one chapter per frame behind a loading overlay. Later
    /// calls just reshow it and scroll to the saved stop. Content height is 75 per chapter plus 25,
    /// so 10 chapters give 775.
    /// </summary>
    public IEnumerator ChapterManagerLerp()
    {
        chapterManager.mainRoot.SetActive(false);

        // Scroll offset is 75 per row, one row above the stop: a stop of 4 scrolls to (4-1)*75 =
        // 225, and a stop of 0 clamps to 0.
        if (chapterListBuilt)
        {
            chapterManager.chapterRoot.SetActive(true);
            chapterManager.content.anchoredPosition3D = new Vector3(chapterManager.content.anchoredPosition3D.x, Mathf.Max(0, currentChapterStop - 1) * 75, 0);
            yield break;
        }

        chapterManager.loadingUI.SetActive(true);

        store nStore = LoadJsonLevels();
        int maxChapter = chapterManager.maxChapters;
        int maxSize = maxChapter * 75 + 25;
        int currentChapter = nStore.lastCh;
        // lastLv counts from 1, so subtracting 1 gives how many levels of the furthest chapter are
        // done: lastLv 3 means 2 finished.
        int currentLevel = nStore.lastLv - 1;

        yield return new WaitForEndOfFrame();

        // Word counting is kept only in the editor.
        if (!Application.isEditor)
        {
            isWordCounter = false;
        }

        int currentAllLevel = 0;

        chapterManager.content.sizeDelta = new Vector2(0, maxSize);

        int maxNormalWordCounter = 0;
        int maxHiddenWordCounter = 0;

        string chaptersJson = GameCenter.TryDecrypt_2V(StartupGame._startupGame.allchapters_split.text);

        chStr chapterData = JsonUtility.FromJson<chStr>(chaptersJson);

        Debug.Log(chapterData.words + " , " + chapterData.hideWords);

        // The chapter count from the decrypted data replaces the inspector's maxChapters, so the
        // list length follows the data.
        maxChapter = chapterData.levels.Length;
        chapterManager.chapters = new ItemScript[maxChapter];

        for (int i = 0; i < maxChapter; i++)
        {
            int chNumber = i + 1;
            chapterManager.chapters[i] = Instantiate(chapterManager.newChapter);
            chapterManager.chapters[i].gameObject.SetActive(true);
            chapterManager.chapters[i].name = "Chapter_" + (i + 1);
            chapterManager.chapters[i].itemID = chNumber;

            FixParent(chapterManager.chapters[i].gameObject, chapterManager.content);
            
            int maxLevel = chapterData.levels[i];

            int finishedLevels = 0;

            // finishedLevels is maxLevel for chapters before the furthest one, -1 (locked) for
            // chapters after it, and lastLv-1 for the furthest chapter itself.
            if (chNumber == currentChapter)
            {
                finishedLevels = Mathf.Max(0, currentLevel);
            }
            if (chNumber > currentChapter)
            {
                finishedLevels = -1;
            }
            if (chNumber < currentChapter)
            {
                finishedLevels = maxLevel;
            }

            // currentAllLevel is a running total of levels up to and including this chapter. With
            // chapters of 10 and 12 levels, chapter 2 gets 22 here.
            currentAllLevel += maxLevel;

            if (finishedLevels >= 0)
            {
                chapterManager.chapters[i].SetText("فصل " + chNumber + " - تا مرحله " + currentAllLevel);

                // finishedLevels equals maxLevel only for finished chapters, so this branch is the one
                // unfinished unlocked chapter, and it records where the scroll stops.
                if (finishedLevels < maxLevel) // < maxLevel
                {
                    // Shows the next level to play: with 2 of 12 done, the text reads "3/12".
                    chapterManager.chapters[i].SetMainText(finishedLevels + 1 + "/" + maxLevel);
                    currentChapterStop = i;

                    chapterManager.chapters[i].orginalUI.sprite = chapterManager.flagOff;
                }
                else
                {
                    chapterManager.chapters[i].eventShow[0].SetActive(true);
                    chapterManager.chapters[i].orginalUI.sprite = chapterManager.flagOn;
                    chapterManager.chapters[i].mainTextUI.gameObject.SetActive(false);
                }

                chapterManager.chapters[i].buttonItem.interactable = true;
            }
            else
            {
                chapterManager.chapters[i].SetText("فصل " + chNumber);
                chapterManager.chapters[i].SetMainText("-/-");
                chapterManager.chapters[i].buttonItem.interactable = false;

                chapterManager.chapters[i].orginalUI.sprite = chapterManager.flagOff;
            }

            // Packs the chapter number, finished count, level count and number of levels before
            // this chapter; OpenChapter unpacks these four. For chapter 2 in the example, w is
            // 22-12 = 10.
            chapterManager.chapters[i].advID = new Vector4(chNumber, finishedLevels, maxLevel, currentAllLevel - maxLevel);

            // Yielding a frame per chapter spreads the Instantiate calls over frames, so the
            // loading overlay can show.
            yield return new WaitForEndOfFrame();
        }

        maxSize = maxChapter * 75 + 25;
        chapterManager.content.sizeDelta = new Vector2(0, maxSize);

        // If no unfinished chapter set a stop and the field is still negative, the list scrolls to
        // the last chapter.
        if (currentChapterStop < 0)
        {
            currentChapterStop = maxChapter;
        }

        chapterManager.content.anchoredPosition3D = new Vector3(chapterManager.content.anchoredPosition3D.x, Mathf.Max(0, currentChapterStop - 1) * 75, 0);

        chapterListBuilt = true;
        chapterManager.loadingUI.SetActive(false);
        chapterManager.chapterRoot.SetActive(true);

        if (isWordCounter)
        {
            Debug.Log("All Words is [" + maxNormalWordCounter + "] and Hidden Words is [" + maxHiddenWordCounter + "]");
        }

        // Clears the "stRand" key once the list is built.
        PlayerPrefs.DeleteKey("stRand");
    }

    /// <summary>
    /// Fills the level list for the tapped chapter from its advID. A pool of 50 ItemScript slots is
    /// created once and reused: every slot is hidden first, then only the chapter's levels are
    /// shown. Height is 70 per level plus 25, so 20 levels give 1425.
    /// </summary>
    public void OpenChapter(ItemScript gItem)
    {
        int itemID = gItem.itemID - 1;
        int chapterSelected = (int)gItem.advID.x;
        int currentLevel = (int)gItem.advID.y;
        int levelLength = (int)gItem.advID.z;
        int startFrom = (int)gItem.advID.w;

        int maxSize = levelLength * 70 + 25;
        int maxShow = 50;
        int currentStopLevel = 0;

        chapterManager.levelChapterUI.gameObject.SetActive(true);

        chapterManager.levelChapterUI.eventShow[0].GetComponent<RectTransform>().sizeDelta = new Vector2(0, maxSize);

        if (!levelIsBuild)
        {
            chapterManager.levels = new ItemScript[maxShow];
            levelIsBuild = true;
        }

        for (int i = 0; i < maxShow; i++)
        {
            if (chapterManager.levels[i])
            {
                chapterManager.levels[i].gameObject.SetActive(false);
            }
        }

        Debug.Log(levelLength);

        for (int i = 0; i < levelLength; i++)
        {
            if (chapterManager.levels[i] == null)
            {
                chapterManager.levels[i] = Instantiate(chapterManager.levelChapterUI.eventShow[1].GetComponent<ItemScript>());
            }

            // Global numbering continues across chapters: with 10 levels before this chapter, its
            // first level is 11.
            int globalLevel = startFrom + (i + 1);

            chapterManager.levels[i].gameObject.SetActive(true);
            chapterManager.levels[i].name = "Level_" + globalLevel;
            chapterManager.levels[i].itemID = globalLevel;

            FixParent(chapterManager.levels[i].gameObject, chapterManager.levelChapterUI.eventShow[0].transform);

            chapterManager.levels[i].SetText("مرحله " + globalLevel);

            // Levels before the chapter's finished count show as replayable (restart sprite); the
            // level equal to it is the playable one; later levels are disabled.
            if (i < currentLevel)
            {
                chapterManager.levels[i].orginalUI.gameObject.SetActive(true);
                chapterManager.levels[i].buttonItem.interactable = true;
                chapterManager.levels[i].progressUI.sprite = chapterManager.restart;
            }
            else
            {
                chapterManager.levels[i].orginalUI.gameObject.SetActive(false);
                if (i == currentLevel)
                {
                    chapterManager.levels[i].buttonItem.interactable = true;
                    chapterManager.levels[i].progressUI.sprite = chapterManager.start;
                    currentStopLevel = i;
                }
                else
                {
                    chapterManager.levels[i].buttonItem.interactable = false;
                    chapterManager.levels[i].progressUI.sprite = chapterManager.startOff;
                }
            }

            // Packs the chapter, the 1-based level within the chapter, the chapter length and the
            // global level, which StartNewLevel reads back.
            chapterManager.levels[i].advID = new Vector4(chapterSelected, i + 1, levelLength, globalLevel);
        }

        // Scrolls so the playable level sits two rows below the top: stop 5 gives (5-2)*70 = 210,
        // and stops 0 to 2 clamp to 0.
        chapterManager.levelChapterUI.eventShow[0].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(chapterManager.levelChapterUI.eventShow[0].GetComponent<RectTransform>().anchoredPosition3D.x, Mathf.Max(0, currentStopLevel - 2) * 70, 0);

        Debug.Log(gItem.advID + " , " + itemID);
    }

    /// <summary>
    /// Sets the chapter, level and global counter from the tapped level item, writes them to
    /// progress, then moves to the next page.
    /// </summary>
    public void StartNewLevel(ItemScript gItem)
    {
        chapterNumber = (int)gItem.advID.x;
        levelNumber = (int)gItem.advID.y;
        int lvlLength = (int)gItem.advID.z;
        fakeLevel = (int)gItem.advID.w;

        SaveLevels();

        NextPage();
    }

    /// <summary>
    /// After reparenting, it resets local rotation, position and scale, so a freshly instantiated
    /// item sits at the parent's origin at unit scale.
    /// </summary>
    public void FixParent(GameObject uiC, Transform parentUI)
    {
        uiC.transform.GetComponent<RectTransform>().SetParent(parentUI);

        uiC.transform.localEulerAngles = new Vector3(0, 0, 0);
        uiC.transform.localPosition = new Vector3(0, 0, 0);
        uiC.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// A missing save yields "{ }", so a fresh player gets a store with default field values.
    /// </summary>
    public store LoadJsonLevels()
    {
        string savedJson = GameCenter.LoadGame("gjs", "{ }");
        Debug.Log(savedJson);
        return JsonUtility.FromJson<store>(savedJson);
    }

    /// <summary>
    /// The furthest point (lastCh, lastLv) moves only when both the chapter and the level are at or
    /// past the stored values. The current point and allLv always take the chosen level, and lalv
    /// only grows. Nothing is written while a challenge timer runs.
    /// </summary>
    public void SaveLevels()
    {
        store jStore = LoadJsonLevels();

        if (chapterNumber >= jStore.lastCh && levelNumber >= jStore.lastLv)
        {
            jStore.lastCh = chapterNumber;
            jStore.lastLv = levelNumber;
        }

        jStore.curCh = chapterNumber;
        jStore.curLv = levelNumber;

        jStore.allLv = fakeLevel;

        if (fakeLevel > jStore.lalv)
        {
            jStore.lalv = fakeLevel;
        }

        string saveLevles = JsonUtility.ToJson(jStore);

        if (!GameCenter.challengeTimer)
        {
            GameCenter.SaveGame("gjs", saveLevles);
        }
        Debug.Log(saveLevles);
    }

    /// <summary>
    /// Advances progress after a level is won. When the current point is the furthest point, both
    /// move forward together. At or past the chapter's level count (chapterWords.levels.Length),
    /// they roll to level 1 of the next chapter: with 12 levels and lastLv 12, chapter 3 becomes
    /// chapter 4, level 1. When replaying an earlier level, only the current point moves.
    /// </summary>
    public void SaveNextLevels()
    {
        store jStore = LoadJsonLevels();

        if (jStore.curLv >= jStore.lastLv && jStore.curCh >= jStore.lastCh)
        {
            if (jStore.lastLv >= chapterWords.levels.Length)
            {
                jStore.lastCh += 1;
                jStore.curCh = jStore.lastCh;
                jStore.lastLv = 1;
                jStore.curLv = 1;
            }
            else
            {
                jStore.curLv += 1;
                jStore.lastLv = jStore.curLv;
            }
        }
        else
        {
            if (jStore.curLv >= chapterWords.levels.Length)
            {
                jStore.curCh += 1;
                jStore.curLv = 1;
            }
            else
            {
                jStore.curLv += 1;
            }
        }

        // allLv counts the global level and always goes up by one; lalv keeps its highest value.
        jStore.allLv += 1;

        if (jStore.allLv > jStore.lalv)
        {
            jStore.lalv = jStore.allLv;
        }

        string saveLevles = JsonUtility.ToJson(jStore);

        if (!GameCenter.challengeTimer)
        {
            GameCenter.SaveGame("gjs", saveLevles);
        }
        Debug.Log(saveLevles);

        // Resets

        PlayerPrefs.SetInt("ghint", 0);
        // Resets the per-level "ghint" and "share_lv" counters for the new level.
        PlayerPrefs.SetInt("share_lv", 0);

        send_time_detail();
    }

    /// <summary>
    /// Returns true when the current point is at or past the furthest reached point, meaning the
    /// player is on new content rather than a replay.
    /// </summary>
    public bool GetNewLevels()
    {
        bool reachMaxLevel = false;

        store jStore = LoadJsonLevels();

        if (jStore.curLv >= jStore.lastLv && jStore.curCh >= jStore.lastCh)
        {
            reachMaxLevel = true;
        }

        return reachMaxLevel;
    }

    /// <summary>
    /// Loads the saved position into the runtime fields. previousLevels marks a replay. levelNumber
    /// is only ever raised here, never lowered.
    /// </summary>
    public void LoadStartLevels()
    {
        store jStore = LoadJsonLevels();

        bool onNewLevel = GetNewLevels();

        chapterNumber = jStore.curCh;
        mainLevelNumber = jStore.curLv;
        fakeLevel = jStore.allLv;
        maxCurrentLevel = jStore.lastLv;

        previousLevels = !onNewLevel;

        Debug.Log("fakeLevel: " + fakeLevel + " , maxCurrentLevel: " + maxCurrentLevel);
        Debug.Log("chapterNumber: " + chapterNumber + " , mainLevelNumber: " + mainLevelNumber);

        if (mainLevelNumber > levelNumber)
        {
            levelNumber = mainLevelNumber;
        }

        levelNumberText.text = fakeLevel.ToString();
        Debug.Log("levelNumber: " + levelNumber);
    }

    /// <summary>
    /// Returns whether GameCenter.GetAssets yields a non-null asset for the chapter.
    /// </summary>
    public bool GetChapterExist(int chNumber)
    {
        bool exist = false;
        TextAsset chapterAsset = GameCenter.GetAssets(chNumber);

        if (chapterAsset == null)
        {
            exist = false;
        }
        else
        {
            exist = true;
        }

        return exist;
    }

    public void SoundSettings(Toggle tSetting)
    {
        GameCenter.Audio.gameAudio = tSetting.isOn;
        UpdateSettings();
    }

    public void MusicSettings(Toggle tSetting)
    {
        GameCenter.Audio.musicAudio = tSetting.isOn;
        UpdateSettings();
    }

    /// <summary>
    /// Starts or stops the music to match the toggle. When force is false, it also stores both
    /// toggles as 1/0 in "sfxc" and "musc". With both off, the whole AudioListener is paused and
    /// muted; otherwise it is resumed at full volume.
    /// </summary>
    void UpdateSettings(bool force = false)
    {
        // Guards calls made outside play mode, such as from the editor, where the music source
        // should not be touched.
        if (!Application.isPlaying)
        {
            return;
        }

        AudioSource musicSource = musicManager.GetComponent<AudioSource>();

        if (GameCenter.Audio.musicAudio)
        {
            if (!musicSource.isPlaying)
            {
                musicManager.GetComponent<AudioScript>().PlaySetupAudio();
            }
        }
        else
        {
            musicSource.Stop();
        }

        if (!force)
        {
            int enabledFlag = 1;

            if (!GameCenter.Audio.gameAudio)
            {
                enabledFlag = 0;
            }

            PlayerPrefs.SetInt("sfxc", enabledFlag);

            enabledFlag = 1;
            if (!GameCenter.Audio.musicAudio)
            {
                enabledFlag = 0;
            }

            PlayerPrefs.SetInt("musc", enabledFlag);
        }

        if ((!GameCenter.Audio.gameAudio) && (!GameCenter.Audio.musicAudio))
        {
            AudioListener.pause = true;
            AudioListener.volume = 0;
        }
        else
        {
            AudioListener.pause = false;
            AudioListener.volume = 1;
        }
    }

    /// <summary>
    /// Missing keys default to 1, so sound and music start on. Passing force keeps UpdateSettings
    /// from writing the values it was just given back to PlayerPrefs.
    /// </summary>
    public void LoadAudioStore()
    {
        int enabledFlag = PlayerPrefs.GetInt("sfxc", 1);

        if (enabledFlag == 0)
        {
            GameCenter.Audio.gameAudio = false;
        }
        else
        {
            GameCenter.Audio.gameAudio = true;
        }

        enabledFlag = PlayerPrefs.GetInt("musc", 1);

        if (enabledFlag == 0)
        {
            GameCenter.Audio.musicAudio = false;
        }
        else
        {
            GameCenter.Audio.musicAudio = true;
        }

        // Setting the toggles may fire their change handlers, which write the same values back.
        soundSetting.isOn = GameCenter.Audio.gameAudio;
        musicSetting.isOn = GameCenter.Audio.musicAudio;

        UpdateSettings(true);
    }

    public void OpenInstagram()
    {
        try
        {
            Application.OpenURL("instagram://user?username=examplestudio");
        }
        catch (System.Exception e)
        {
            Application.OpenURL("https://www.instagram.com/examplestudio");
            Debug.Log("Error: " + e.Message);
        }
    }

    /// <summary>
    /// Opens a mail draft whose subject carries the app version, tagged for Google Play builds. The
    /// body carries the device identifier, the global level and the "dbc" day count.
    /// </summary>
    public void SendEmail()
    {
        string appVersion = Application.version;

        if (GameCenter.googleplay_support)
        {
            appVersion = "[GooglePlay] " + Application.version;
        }

        int dayCount = PlayerPrefs.GetInt("dbc", 0);

        string emailBody = "DEVICE: " + SystemInfo.deviceUniqueIdentifier + "\nLevel: " + fakeLevel + " Days: " + dayCount + "\n\n";
        string appEmail = "mailto:support@mail.example?subject=Fandoogh Game " + appVersion + "&body=" + emailBody;

        Application.OpenURL(appEmail);
    }

    public void FreeHints()
    {
        MobileAds.mobile_ads.OpenVideoWindows();
    }

    public void FreeReplayChallenge()
    {
        MobileAds.mobile_ads.Cht_OpenVideoWindows();
    }

    /// <summary>
    /// While the circle of words is being rearranged, escape handling is skipped.
    /// </summary>
    void ExitUpdate()
    {
        if (rearrangeCircleWord)
        {
            return;
        }
        EscapeManager();
    }

    /// <summary>
    /// Both branches set escapeKey and show a confirmation dialog. The message_id chosen here is
    /// what MessageRespond uses to route the player's answer.
    /// </summary>
    public void ExitApplication()
    {
        if (GameCenter.challengeTimer)
        {
            escapeKey = true;

            msgClass msgManager = new msgClass();
            msgManager.message_id = "QuitGame_Challenge";
            msgManager.windows_scale = 400;
            msgManager.title_text = "خروج از چالش";
            msgManager.ok_button_text = "بله";
            msgManager.cancel_button_text = "نه";
            msgManager.description_text = "میخواهی از چالش روزانه خارج شوی؟\n\nبا انتخاب بله به خانه اصلی بر میگردید.";

            MessageScript._message.ShowNewMessage(msgManager);
        }
        else
        {
            escapeKey = true;
            msgClass msgManager = new msgClass();
            msgManager.message_id = "QuitGame";
            msgManager.title_text = "تایید خروج";
            msgManager.ok_button_text = "خروج";
            msgManager.cancel_button_text = "برگشت";
            msgManager.description_text = "میخواهی از بازی خارج شوی؟";

            MessageScript._message.ShowNewMessage(msgManager);
        }
    }

    /// <summary>
    /// Handles every dialog answer. Any respond_id above 0 counts as acceptance. Each id is checked
    /// in its own if, so exactly the matching branch acts. Only the quit, start and open dialogs
    /// clear escapeKey. CloseWindows runs first for every answer, so the button sound always plays.
    /// </summary>
    public void MessageRespond(string message_id, int respond_id)
    {
        Debug.Log("[Message ID [" + message_id + "] Respond ID [" + respond_id + "] ");
        CloseWindows();

        if (message_id == "QuitGame")
        {
            escapeKey = false;
            if (respond_id > 0)
            {
                Application.Quit();
            }
        }

        if (message_id == "QuitGame_Challenge")
        {
            escapeKey = false;
            if (respond_id > 0)
            {
                PreviousPage();
            }
        }

        if (message_id == "EndGame")
        {
            if (respond_id > 0)
            {
                SendEmail();
            }
        }

        if (message_id == "EndGame_Update")
        {
            if (respond_id > 0)
            {
                OpenAppCounter();
            }
        }

        if (message_id == "Hints_VideoAds_Open")
        {
            if (respond_id > 0)
            {
                MobileAds.mobile_ads.OnPlayVideoAds(1);
            }
        }

        if (message_id == "Replay_VideoAds_Open")
        {
            if (respond_id > 0)
            {
                MobileAds.mobile_ads.OnPlayVideoAds(2);
            }
        }

        if (message_id == "open_url")
        {
            if (respond_id > 0)
            {
                // The URL comes from the ads component's button event; it is opened only when that
                // value is not empty.
                if (MobileAds.mobile_ads.message_buttonEvent != string.Empty)
                {
                    Application.OpenURL(MobileAds.mobile_ads.message_buttonEvent);
                }
            }
        }

        if (message_id == "StartGame")
        {
            escapeKey = false;
            if (respond_id > 0)
            {
                StartGame();
            }
        }

        if (message_id == "OpenChallenge")
        {
            escapeKey = false;
            if (respond_id > 0)
            {
                Menu_OpenDailyChallenge();
            }
        }

        if (message_id == "OpenChapters")
        {
            escapeKey = false;
            if (respond_id > 0)
            {
                ChapterManager();
            }
        }

        if (message_id == "OpenShop")
        {
            escapeKey = false;
            if (respond_id > 0)
            {
                OpenShop();
            }
        }

        if (message_id == "StartGame_Update")
        {
            if (respond_id > 0)
            {
                OpenAppCounter();
            }
            else
            {
                // Declining the update prompt goes on with the normal start through
                // StartGame_Push.
                StartGame_Push();
            }
        }

        if (message_id == "ChallengeStart_Tutorial")
        {
            if (respond_id > 0)
            {
                // Step 5 is stored before the challenge starts, so the tutorial flow sees where it
                // is.
                cht_tutorial_step = 5;
                Menu_StartDailyChallenge();
            }
        }

        if (message_id == "NoBazaarAccess")
        {
            if (respond_id > 0)
            {
                Application.OpenURL("https://cafebazaar.ir");
            }
        }
    }

    /// <summary>
    /// On Google Play builds, a locked shop does not open, and force_direct_purchase turns off
    /// bazaarBillingSupport first. buttonItem is shown only when bazaarBillingSupport is false, and
    /// never on other builds. The special-package slot and its short name follow GameCenter.
    /// </summary>
    public void OpenShop()
    {
        if (GameCenter.googleplay_support)
        {
            if (GameCenter.locked_shop)
            {
                return;
            }

            if (GameCenter.force_direct_purchase)
            {
                GameCenter.bazaarBillingSupport = false;
            }

            gameShopPanel.buttonItem.gameObject.SetActive(!GameCenter.bazaarBillingSupport);
        }
        else
        {
            gameShopPanel.buttonItem.gameObject.SetActive(false);
        }

        openHiddenBookPanel = true;
        Debug.Log(GameCenter.special_shop_package);
        gameShopPanel.eventShow[6].SetActive(GameCenter.special_shop_package);

        if (!string.IsNullOrEmpty(GameCenter.special_shop_shortname))
        {
            gameShopPanel.SetMainText(GameCenter.special_shop_shortname);
        }

        gameShopPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clearing openHiddenBookPanel before CloseWindows matches what OpenShop set.
    /// </summary>
    public void CloseShop()
    {
        openHiddenBookPanel = false;
        gameShopPanel.gameObject.SetActive(false);
        CloseWindows();
    }

    public void OpenPackage(int id)
    {
        Debug.Log(id);

        InAppScript._inapp.InAppPurchaseLaunch(id);
    }

    /// <summary>
    /// Maps a package id to its coin amount. There is no id 9, and unknown ids fall back to the id
    /// 1 amount of 360.
    /// </summary>
    public int GetCoinsPackage(int id)
    {
        int coins = 360;

        switch (id)
        {
            case 1:
                coins = 360;
                break;

            case 2:
                coins = 1080;
                break;

            case 3:
                coins = 1920;
                break;

            case 4:
                coins = 4320;
                break;

            case 5:
                coins = 9360;
                break;

            case 6:
                coins = 21600;
                break;

            case 7:
                coins = 26400;
                break;

            case 8:
                coins = 64800;
                break;

            case 10:
                coins = 4500;
                break;

            case 11:
                coins = 3120;
                break;
        }

        return coins;
    }

    /// <summary>
    /// Maps a package id to its price, on the same ids as GetCoinsPackage. An unknown id gets the
    /// id 1 price.
    /// </summary>
    public int GetPricePackage(int id)
    {
        int coins = 1000;

        switch (id)
        {
            case 1:
                coins = 1000;
                break;

            case 2:
                coins = 3000;
                break;

            case 3:
                coins = 5000;
                break;

            case 4:
                coins = 10000;
                break;

            case 5:
                coins = 20000;
                break;

            case 6:
                coins = 30000;
                break;

            case 7:
                coins = 50000;
                break;

            case 8:
                coins = 120000;
                break;

            case 10:
                coins = 7000;
                break;

            case 11:
                coins = 4000;
                break;
        }

        return coins;
    }

    /// <summary>
    /// Reverse lookup from a Rial price. Every key is ten times the matching GetPricePackage value,
    /// for example 30000 gives id 2. Unknown prices fall back to id 1.
    /// </summary>
    public int GetRialPricePackage(int price)
    {
        int getID = 1;
        switch (price)
        {
            case 10000:
                getID = 1;
                break;

            case 30000:
                getID = 2;
                break;

            case 50000:
                getID = 3;
                break;

            case 100000:
                getID = 4;
                break;

            case 200000:
                getID = 5;
                break;

            case 300000:
                getID = 6;
                break;

            case 500000:
                getID = 7;
                break;

            case 1200000:
                getID = 8;
                break;

            case 70000:
                getID = 10;
                break;

            case 40000:
                getID = 11;
                break;
        }

        return getID;
    }

    /// <summary>
    /// Reverse lookup from a Toman price, whose keys equal GetPricePackage's values. Unknown prices
    /// fall back to id 1.
    /// </summary>
    public int GetTomanPricePackage(int price)
    {
        int getID = 1;
        switch (price)
        {
            case 1000:
                getID = 1;
                break;

            case 3000:
                getID = 2;
                break;

            case 5000:
                getID = 3;
                break;

            case 10000:
                getID = 4;
                break;

            case 20000:
                getID = 5;
                break;

            case 30000:
                getID = 6;
                break;

            case 50000:
                getID = 7;
                break;

            case 120000:
                getID = 8;
                break;

            case 7000:
                getID = 10;
                break;

            case 4000:
                getID = 11;
                break;
        }

        return getID;
    }

    public void SetupPurchaseTransaction(InputField inputTrans)
    {
        string trFailed = GameCenter.LoadGame("tranid", string.Empty);

        // The loading panel goes up before validation and is lowered here only when the entry is
        // rejected.
        _interface.LoadingTopPanel(true);
        string getID = inputTrans.text;
        inputTrans.text = string.Empty;


        // Rejects an empty entry, one shorter than 3 characters, or one containing a space or a
        // dot, before anything is stored.
        if ((getID == null) || (getID.Contains(" ")) || (getID == string.Empty) || (getID.Contains(".")) || (getID.Length < 3))
        {
            _interface.LoadingTopPanel(false);
            return;
        }

        // The id is saved under "tranid" before the check, so it stays stored whatever the check
        // returns.
        GameCenter.SaveGame("tranid", getID);

        InAppScript._inapp.PurchaseURL_Check(getID);

        setFailed = true;
    }

    /// <summary>
    /// Consumes the pending notification group key once. "OpenChallenge" sets
    /// displayChallengeStartup, so Menu_SetupDailyChallenge opens the challenge, and
    /// "CollectReward" sets fastChance. Other keys are only cleared.
    /// </summary>
    public void OpenNotificationSetting()
    {
        if (GameCenter.groupKey == string.Empty)
        {
            // Do Nothing
        }
        else
        {
            switch (GameCenter.groupKey)
            {
                case "OpenChallenge":

                    displayChallengeStartup = true;
                    break;

                case "CollectReward":

                    fastChance = true;
                    break;

                case "CollectVideoAds":

                    break;

                case "GuessOffer":

                    break;

                case "ShopOffer":

                    break;
            }

            GameCenter.groupKey = string.Empty;
        }
    }

    int currentChallengeValue { get; set; }
    int maxChallengeValue { get; set; }
    int max_challenge_timer
    {
        get
        {
            return 91;
        }
    }
    int extra_time
    {
        get
        {
            return 30;
        }
    }

    int replay_challenge_coins
    {
        get
        {
            return 30;
        }
    }

    public static float reset_challenge { get; set; }

    /// <summary>
    /// On the main menu, the tutorial jumps straight to step 3. Elsewhere it stores step 1, shows
    /// clickOff if it is assigned, and goes back a page, leaving the rest to the step logic in
    /// GoToChallengeTutorial.
    /// </summary>
    public void StartChallengeTutorial()
    {
        CloseWindows();

        if (mainMenu)
        {
            cht_tutorial_step = 3;
            StartCoroutine(GoToChallengeTutorial());
        }
        else
        {
            cht_tutorial_step = 1;
            if (clickOff)
            {
                clickOff.SetActive(true);
            }
            PreviousPage();
        }

        Debug.Log(mainMenu + " , " + cht_tutorial_step);
    }

    /// <summary>
    /// Waits one frame, then acts on cht_tutorial_step. Step 1 becomes step 3 after a 1.1 second
    /// wait and falls into the step 3 block in the same run. Step 2 shows the challenge tutorial.
    /// Step 3 hides it and shows the first tutorial panel. Any other step does nothing.
    /// </summary>
    IEnumerator GoToChallengeTutorial()
    {
        yield return new WaitForEndOfFrame();

        Debug.Log("cht_tutorial_step: " + cht_tutorial_step);

        if (cht_tutorial_step == 1)
        {
            cht_tutorial_step = 3;
            yield return new WaitForSeconds(1.1f);
        }

        if (cht_tutorial_step == 2)
        {
            openHiddenBookPanel = true;

            challengeTutorial.SetActive(true);

            store nStore = LoadJsonLevels();
            // Once allLv reaches 33, a stored "tut" value of 19 moves on to 33; any other value is
            // left as it is.
            if (nStore.allLv >= 33)
            {
                int savedTut = PlayerPrefs.GetInt("tut", 0);

                if (savedTut == 19)
                {
                    PlayerPrefs.SetInt("tut", 33);
                }
            }
        }

        if (cht_tutorial_step == 3)
        {
            openHiddenBookPanel = true;

            challengeTutorial.SetActive(false);

            tutorialsPanel[0].SetActive(true);
        }
    }

    /// <summary>
    /// Shows the challenge button only once allLv reaches 33 or lastCh passes 6. It then waits for
    /// pauseToOpenNewWindows to clear, takes it, and loads the stored challenge. It resets that
    /// challenge when it is closed, belongs to a different current level, or has an invalid chapter
    /// or level.
    /// </summary>
    public IEnumerator Menu_SetupDailyChallenge()
    {
        StartCoroutine(GoToChallengeTutorial());

        reset_challenge = 1.65f;

        bool cht_continue = false;

        store nStore = LoadJsonLevels();

        Debug.Log(nStore.allLv);
        if (nStore.allLv >= 33 || nStore.lastCh > 6)
        {
            cht_continue = true;
        }

        challengeButton.gameObject.SetActive(cht_continue);

        if (!cht_continue)
        {
            yield break;
        }

        // Spins one frame at a time until another window releases the flag, then claims it, so
        // only one startup window opens at a time.
        while (pauseToOpenNewWindows == true)
        {
            yield return new WaitForEndOfFrame();
        }

        pauseToOpenNewWindows = true;

        yield return new WaitForSeconds(.6f);

        string cht_json = GameCenter.LoadGame("cht_name", string.Empty);

        // A player with no saved challenge and no tutorial in progress is sent to tutorial step 2.
        if (cht_json == string.Empty && cht_tutorial_step <= 0)
        {
            cht_tutorial_step = 2;
            StartCoroutine(GoToChallengeTutorial());
        }

        fixed_date = new System.DateTime(2019, 3, 11);

        Vector2 cht_current_level = new Vector2();

        GameCenter.challengeTimer = false;

        cht_store = new chstore();

        LoadChallengeData();

        bool cht_close = cht_store.GetCloseChallenge();

        int cht_ch = cht_store.getChapter;
        int cht_lv = cht_store.getLevel;

        cht_current_level = cht_getCurrentLevel;

        // The stored challenge id must equal cht_getCurrentLevel; a mismatch, like a chapter or
        // level below 1, starts a fresh challenge.
        if (cht_current_level != cht_store.mst.id || cht_ch < 1 || cht_lv < 1)
        {
            cht_close = true;
        }

        Debug.Log(cht_close);

        if (cht_close)
        {
            cht_store = new chstore();

            cht_store.points = 0;
            cht_store.max_points = 0;
            cht_store.mst.points = 0;
            cht_store.mst.max_points = 0;

            cht_current_level = cht_getCurrentLevel;

            cht_store.SetLevels((int)cht_current_level.x, (int)cht_current_level.y);
            SaveChallengeData();

            challengeButton.eventHidden[0].SetActive(true);

            // A fresh challenge also zeroes the daily hint and share counters and the per-day
            // replay and win/loss tags, then pushes the tags.
            PlayerPrefs.SetInt("nday", 0);
            PlayerPrefs.SetInt("ghint_ch", 0);
            PlayerPrefs.SetInt("share_ch", 0);

            GameCenter.new_chtag.re_today = 0;
            GameCenter.new_chtag.re_today_pay = 0;
            GameCenter.new_chtag.re_today_free = 0;

            GameCenter.new_chtag.re_win = 0;
            GameCenter.new_chtag.re_lost = 0;
            SaveChallengeTags();
        }

        if (cht_store.mst.max_points <= 0)
        {
            challengeButton.eventHidden[0].SetActive(true);
        }

        // The marker stays on while points are below max_points or while no max_points has been
        // set.
        if (cht_store.mst.points < cht_store.mst.max_points || cht_store.mst.max_points <= 0)
        {
            challengeButton.eventShow[0].SetActive(true);
        }
        else
        {
            challengeButton.eventShow[0].SetActive(false);
        }

        // Opens the challenge automatically only when it was asked for and the chapter menu is not
        // the target, and only when no tutorial step is active. Only the else branch clears
        // pauseToOpenNewWindows here.
        if (displayChallengeStartup && !displayChapters)
        {
            yield return new WaitForSeconds(.1f);
            displayChallengeStartup = false;
            if (cht_tutorial_step <= 0)
            {
                Menu_OpenDailyChallenge();
            }
        }
        else
        {
            pauseToOpenNewWindows = false;
        }
    }

    /// <summary>
    /// Sends each challenge counter as a separate tag, then stores the whole record as JSON under
    /// "ch_tag" for LoadChallengeTags.
    /// </summary>
    public void SaveChallengeTags()
    {
        string stags = string.Empty;

        GameCenter.SendTag("cht_Days", GameCenter.new_chtag.id);
        GameCenter.SendTag("cht_Scores", GameCenter.new_chtag.score);
        GameCenter.SendTag("cht_TodayScore", GameCenter.new_chtag.day_score);

        GameCenter.SendTag("cht_Win", GameCenter.new_chtag.win);
        GameCenter.SendTag("cht_Lost", GameCenter.new_chtag.lost);
        GameCenter.SendTag("cht_Rewards", GameCenter.new_chtag.reward);

        GameCenter.SendTag("cht_ReToday", GameCenter.new_chtag.re_today);
        GameCenter.SendTag("cht_ReCoins", GameCenter.new_chtag.re_coins);
        GameCenter.SendTag("cht_ReVideo", GameCenter.new_chtag.re_video);
        GameCenter.SendTag("cht_Special", GameCenter.new_chtag.special);

        stags = JsonUtility.ToJson(GameCenter.new_chtag);
        PlayerPrefs.SetString("ch_tag", stags);
    }

    /// <summary>
    /// A missing "ch_tag" key yields "{ }", which gives a record with default counter values.
    /// </summary>
    public void LoadChallengeTags()
    {
        string stags = string.Empty;

        stags = PlayerPrefs.GetString("ch_tag", "{ }");
        Debug.Log(stags);
        GameCenter.new_chtag = JsonUtility.FromJson<chtag>(stags);
    }

}
