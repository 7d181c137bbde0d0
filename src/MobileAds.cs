/*
 * Drives every ad the game shows through the Tapsell Plus SDK (rewarded video, fullscreen and
 * native banners) and applies the remote settings that tune them. A persistent singleton
 * initializes the SDK once in Start, then runs two endless coroutines: one keeps a rewarded video
 * requested, the other rebuilds native banners on a timer. Video state is shared through
 * canReconnectToVideo, which marks a request in flight, and through videoAdsStatus, which other
 * scripts read. ServerMessageUpdate downloads a JSON config that sets the limits, timers and
 * banner switches read here, then may show a server message window. Rewards are dispatched after a
 * confirmed view according to the mode passed to OnPlayVideoAds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Tapsell;

/// <summary>
/// Expected once, on a persistent object, because the static mobile_ads is overwritten by every
/// Awake and ServerMessageUpdate writes its settings through it.
/// </summary>
public class MobileAds : MonoBehaviour
{
    /// <summary>
    /// Flags other code reads to enable or disable video buttons; each SDK callback below rewrites
    /// them.
    /// </summary>
    public vdStatus videoAdsStatus;
    public static MobileAds mobile_ads;

    /// <summary>
    /// Native banner zone used by requestNativeBannerAd, chosen by SetupNativeBanner.
    /// </summary>
    private string hameNama_zoneid_main;

    /// <summary>
    /// Percent-like chance, from remote config, that BuildBanner delays the next native request by
    /// going through Plus9GamesBanner; 0 disables it.
    /// </summary>
    public int evrevio_banner_ads;

    public bool onMenuNativeBanner = true;
    public bool onWindowsNativeBanner = true;
    public bool onLevelFullscreenBanner = true;

    /// <summary>
    /// Master switch checked by both native banner requests together with the per-placement
    /// switches above.
    /// </summary>
    public bool onCloseBanners = false;

    /// <summary>
    /// Becomes true only after ServerMessageUpdate has applied the remote settings, before any
    /// message window is fetched.
    /// </summary>
    public bool loadMessageData;
    /// <summary>
    /// Button event string of the last server message shown, kept for whoever handles that window's
    /// button.
    /// </summary>
    public string message_buttonEvent;

    /// <summary>
    /// DontDestroyOnLoad keeps this instance, its coroutines and the SDK callbacks alive across
    /// scene loads.
    /// </summary>
    void Awake()
    {
        mobile_ads = this;

        DontDestroyOnLoad(this.gameObject);

        videoAdsStatus = new vdStatus();
    }

    private void Start()
    {
        VideoAdsInitialize();
    }

    /// <summary>
    /// Zone for the rewarded video; a different zone is returned when googleplay_support is set.
    /// </summary>
    private string defaultvideo_zoneid
    {
        get
        {
            string id = "YOUR_DEFAULT_VIDEO_ZONE_ID";
            if (GameCenter.googleplay_support)
            { id = "YOUR_DEFAULT_VIDEO_ZONE_ID_GOOGLEPLAY"; }
            return id;
        }
    }

    private string default_zoneid;

    /// <summary>
    /// Guards VideoAdsInitialize so the SDK keys are passed to Initialize only once even if the
    /// method runs again.
    /// </summary>
    private bool initializeVideoSdk;

    /// <summary>
    /// Order matters: the SDK is initialized first, the native zone is set to the menu zone, then
    /// video polling, an immediate video check and the banner loop start.
    /// </summary>
    void VideoAdsInitialize()
    {
        if (!initializeVideoSdk)
        {
            initializeVideoSdk = true;

            Debug.Log("VideoSetup");
            Tapsell.TapsellPlus.Initialize
            ("YOUR_TAPSELL_KEY_1", "YOUR_TAPSELL_KEY_2");

            Tapsell.TapsellPlus.EnableDebug();

            // Allows the first OnVideoAdsChecking call to send a request.
            canReconnectToVideo = true;
        }

        SetupNativeBanner(true);

        StartCoroutine(CheckingForVideoAds());

        // Immediate attempt; CheckingForVideoAds only makes its first try after 6 seconds.
        OnVideoAdsChecking();

        StartCoroutine(RequestBannerAd());
    }

    private string hameNama_zoneid_a
    {
        get
        {
            string t_zoneid = "YOUR_NATIVE_MENU_ZONE_ID";
            if (GameCenter.googleplay_support)
            { t_zoneid = "YOUR_NATIVE_MENU_ZONE_ID"; }
            return t_zoneid;
        }
    }

    private string hameNama_zoneid_b
    {
        get
        {
            string t_zoneid = "YOUR_NATIVE_WINDOWS_ZONE_ID";
            if (GameCenter.googleplay_support)
            { t_zoneid = "YOUR_NATIVE_WINDOWS_ZONE_ID"; }
            return t_zoneid;
        }
    }

    private string hameNama_zoneid_c
    {
        get
        {
            string t_zoneid = "YOUR_NATIVE_GAME_ZONE_ID";
            return t_zoneid;
        }
    }

    /// <summary>
    /// Fullscreen zone for mode 0 of FullscreenBannerAd; binabini_zoneid_b serves mode 1.
    /// </summary>
    private string binabini_zoneid_a
    {
        get
        {
            string t_zoneid = "YOUR_FULLSCREEN_ZONE_ID";
            if (GameCenter.googleplay_support)
            { t_zoneid = "YOUR_FULLSCREEN_ZONE_ID"; }
            return t_zoneid;
        }
    }

    private string binabini_zoneid_b
    {
        get
        {
            string t_zoneid = "YOUR_FULLSCREEN_ZONE_ID_2";
            return t_zoneid;
        }
    }

    /// <summary>
    /// Returns a zone ID but nothing in this class reads it; standard_zoneid_completed below is the
    /// same.
    /// </summary>
    private string standard_zoneid_levels
    {
        get
        {
            string t_zoneid = "YOUR_LEVELS_ZONE_ID";
            if (GameCenter.googleplay_support)
            { t_zoneid = "YOUR_LEVELS_ZONE_ID_GOOGLEPLAY"; }
            return t_zoneid;
        }
    }

    private string standard_zoneid_completed
    {
        get
        {
            string t_zoneid = "YOUR_COMPLETED_ZONE_ID";
            if (GameCenter.googleplay_support)
            { t_zoneid = "YOUR_COMPLETED_ZONE_ID_GOOGLEPLAY"; }
            return t_zoneid;
        }
    }

    /// <summary>
    /// true selects the menu zone, false the in-game zone; requestNativeBannerAd reads the result.
    /// </summary>
    public void SetupNativeBanner(bool main_menu)
    {
        hameNama_zoneid_main = hameNama_zoneid_a;

        if (!main_menu)
        {
            hameNama_zoneid_main = hameNama_zoneid_c;
        }
    }

    string adId;
    string adId_challenge;
    string adId_fullscreen;

    /// <summary>
    /// Retries OnVideoAdsChecking every 30 seconds after a 6-second start; since videoAvailable
    /// never changes, polling lasts as long as the coroutine runs.
    /// </summary>
    IEnumerator CheckingForVideoAds()
    {
        bool videoAvailable = false;

        int retrySeconds = 30;

        yield return new WaitForSeconds(6);

        while (!videoAvailable)
        {
            // An exception here is swallowed so the polling loop survives a failed check.
            try
            {
                OnVideoAdsChecking();
            }

            catch
            {

            }

            yield return new WaitForSeconds(retrySeconds);
        }
    }

    /// <summary>
    /// Seconds between native banner rebuilds in a level (a) and the extra in-level wait (b); both
    /// are replaced by ServerMessageUpdate.
    /// </summary>
    public static int newNativeAdsTime_a = 60;
    public static int newNativeAdsTime_b = 30;

    /// <summary>
    /// Minimum seconds between rewarded videos; 0 or less disables the pause. video_timer holds the
    /// unscaled time of the last confirmed view.
    /// </summary>
    public static int video_max_timer = 0;
    static float video_timer;

    /// <summary>
    /// Set by RequestAd_Level's success callback and polled each frame by TapsellFullscreenBanner.
    /// </summary>
    bool fullscreenAdReady;

    public void FullscreenBannerAd(int mode)
    {
        StartCoroutine(TapsellFullscreenBanner(mode));
    }

    /// <summary>
    /// Requests a fullscreen ad in the chosen zone, waits until it fills, then shows it; mode 1
    /// picks the second zone and any other value the first.
    /// </summary>
    IEnumerator TapsellFullscreenBanner(int mode)
    {
        string zoneid_play = binabini_zoneid_a;
        if (mode == 1)
        {
            zoneid_play = binabini_zoneid_b;
        }

        // RequestAd_Level clears fullscreenAdReady before requesting, so an earlier fill cannot
        // let the wait below pass early.
        RequestAd_Level(zoneid_play, false);

        // Only the success callback sets the flag, so this loop ends only once an ad has filled.
        while (!fullscreenAdReady)
        {
            yield return new WaitForEndOfFrame();
        }

        // The same flag is set before a rewarded video opens in OnPlayVideoAds.
        InAppScript._inapp.openPortPurchase = true;
        ShowAds();
    }

    public string findMainWx = string.Empty;

    string zoneMan = string.Empty;

    public void SetMessageLog(string str)
    { }

    public static TapsellPlusNativeBannerAd nativeAd;
    public static TapsellPlusNativeBannerAd nativeAd2;

    System.Threading.Thread threadConnect;
    string jsonData;

    bool bannerIsShow = false;

    /// <summary>
    /// Endless banner refresh loop: build a banner, wait (60 s in the menu, newNativeAdsTime_a in a
    /// level), drop the old native ads, let GameManager reload its panels, wait newNativeAdsTime_b
    /// more in a level unless it was just completed, then build again.
    /// </summary>
    public IEnumerator RequestBannerAd()
    {
        BuildBanner();
        yield return new WaitForEndOfFrame();

        bool done = false;
        bool inGame = false;

        while (!done)
        {
            // The launcher scene has no GameManager: wait for the first game scene.
            while (!GameManager._interface) yield return null;
            // Always true after the wait above, so the menu or level timing below is always
            // chosen.
            if (GameManager._interface)
            {
                if (GameManager._interface.mainMenu)
                {
                    inGame = false;
                    yield return new WaitForSeconds(60);
                }

                else
                {
                    inGame = true;
                    yield return new WaitForSeconds(newNativeAdsTime_a);
                }
            }

            // Clearing the statics makes OnBannerClick and OnBannerClick2 ignore clicks until a
            // new native ad fills.
            nativeAd = null;
            nativeAd2 = null;

            if (GameManager._interface)
            {
                GameManager._interface.LoadNativeAds();
            }

            if (inGame && GameManager._interface)
            {
                if (!GameManager._interface.mainMenu)
                {
                    bool waitPauseTimer = true;

                    if (GameManager._interface)
                        if (GameManager._interface.completedLevelNow)
                        {
                            waitPauseTimer = false;
                        }

                    if (waitPauseTimer)
                    {
                        yield return new WaitForSeconds(newNativeAdsTime_b);
                    }
                }
            }

            // inGame keeps its value from this pass, so the branches above use the scene seen
            // after the first wait.
            BuildBanner();
        }
    }
    
    /// <summary>
    /// Rolls 0..999 and returns true when the roll lands in a window centered on 500. With
    /// evrevio_banner_ads 10: 100/10 = 10, hitWidth = 1000/10 = 100, window 450..550 inclusive, 101
    /// values, about 10%. With 30: 100/30 = 3, hitWidth 333, window 334..666, about 33%. Values
    /// above 100 make 100/evrevio_banner_ads zero, and the division by it throws
    /// DivideByZeroException.
    /// </summary>
    public bool getBannerAdsEvent
    {
        get
        {
            int roll = 0;
            bool showBanner = false;

            if (evrevio_banner_ads > 0)
            {
                int rollRange = 1000;
                roll = UnityEngine.Random.Range(0, rollRange);

                int hitWidth = rollRange / (100 / evrevio_banner_ads);

                Vector2 hitWindow = new Vector2((rollRange / 2) - (hitWidth / 2), (rollRange / 2) + (hitWidth / 2));

                Debug.Log(roll + " , " + hitWindow);

                // Both bounds inclusive, so the hit count is hitWidth + 1 when hitWidth is even.
                if (roll >= hitWindow.x)
                    if (roll <= hitWindow.y)
                    {
                        showBanner = true;
                    }
            }

            return showBanner;
        }
    }

    ban_sho banner_detail;

    void ClickCounter()
    {
        Debug.Log(banner_detail.url);
    }

    /// <summary>
    /// Reports a click on the first native banner to the SDK; does nothing while nativeAd is
    /// cleared between refreshes.
    /// </summary>
    public void OnBannerClick()
    {
        if (nativeAd == null)
        {
            return;
        }

        nativeAd.onClicked();
        TapsellPlus.onNativeBannerAdClicked(nativeAd.adId);
    }

    public void OnBannerClick2()
    {
        if (nativeAd2 == null)
        {
            return;
        }

        nativeAd2.onClicked();
        TapsellPlus.onNativeBannerAdClicked(nativeAd2.adId);
    }

    /// <summary>
    /// Returns true while fewer than video_max_timer seconds of unscaled time have passed since the
    /// last confirmed view. Example: max 120, last view at 300 s, now 400 s, so 100 &lt; 120 and it
    /// returns true; at 420 s it returns false. Unscaled time keeps the count running while the
    /// game's timeScale is changed.
    /// </summary>
    public bool VideoPauseByTime()
    {
        bool paused = true;
        var now = Time.unscaledTime;

        if (now - video_timer >= video_max_timer)
        {
            paused = false;
        }

        // A zero or negative limit always lets videos through.
        if (video_max_timer <= 0)
        {
            paused = false;
        }

        return paused;
    }

    /// <summary>
    /// Daily-style cap check: compares the "dvt" PlayerPrefs count of confirmed views with
    /// GameCenter.max_video_ads. A max of 0 or less means no videos at all, so it returns false
    /// before the count is compared.
    /// </summary>
    public bool GetVideoPlayTime()
    {
        bool canPlay = true;
        int playedCount = PlayerPrefs.GetInt("dvt", 0);

        if (GameCenter.max_video_ads <= 0)
        {
            return false;
        }

        if (playedCount >= GameCenter.max_video_ads)
        {
            canPlay = false;
        }

        return canPlay;
    }

    /// <summary>
    /// Counts one confirmed view and restarts the pause timer that VideoPauseByTime reads.
    /// </summary>
    public void SetVideoPlayTime()
    {
        int playedCount = PlayerPrefs.GetInt("dvt", 0);
        playedCount++;

        PlayerPrefs.SetInt("dvt", playedCount);

        video_timer = Time.unscaledTime;
    }
    
    /// <summary>
    /// True when a new video request may be sent; cleared just before a request and set again by
    /// every result callback except the no-ad one, which sets it through OnVideoAdsNoAvailable.
    /// </summary>
    bool canReconnectToVideo = true;
    string messageLog = string.Empty;

    /// <summary>
    /// Sends a rewarded video request only when all gates pass: a GameManager exists, the player
    /// has reached the start level, no request is in flight, the view cap is not reached and the
    /// pause timer has run out. Example: videoProcessLevel 5 allows requests from fakeLevel 4 on.
    /// </summary>
    void OnVideoAdsChecking()
    {
        if (!GameManager._interface || GameManager._interface.fakeLevel < (GameManager.videoProcessLevel - 1))
        {
            return;
        }

        if (!canReconnectToVideo)
        {
            return;
        }

        if (!GetVideoPlayTime())
        {
            SetMessageLog("Limited Video is " + GameCenter.max_video_ads);
            return;
        }

        if (VideoPauseByTime())
        {
            SetMessageLog("Timer Video is " + video_max_timer + " Sec");
            return;
        }

        // Cleared before the request so polling cannot send a second one while this one is
        // pending.
        canReconnectToVideo = false;

        RequestAd_Default(defaultvideo_zoneid, true);
    }

    /// <summary>
    /// Requests a rewarded video; the ID of a filled ad goes to adId, which OnPlayVideoAds shows.
    /// The cached argument is not used.
    /// </summary>
    public void RequestAd_Default(string zone, bool cached)
    {
        Tapsell.TapsellPlus
            .RequestAd(zone, result =>
                    {
                        Debug.Log("Action: onAdAvailable");
                        adId = result;

                        OnVideoAdsAvailable();

                        SetMessageLog("onAdAvailable , " + result);
                    },
                    (code, message) =>
                    {
                        Debug.Log("onError");
                        videoAdsStatus.videoAdsAvailable = false;
                        // Error and no-network re-enable requests so the next poll retries;
                        // videoAdsAvailable is cleared in every failure path.
                        canReconnectToVideo = true;
                        SetMessageLog("onError");
                    },
                    () =>
                    {
                        Debug.Log("No Ad Available");
                        OnVideoAdsNoAvailable();
                        videoAdsStatus.videoAdsAvailable = false;
                        SetMessageLog("onNoAdAvailable");
                    },
                    () =>
                    {
                        Debug.Log("No Network");
                        videoAdsStatus.videoAdsAvailable = false;
                        canReconnectToVideo = true;
                        SetMessageLog("onNoNetwork");
                    }
            );
    }

    /// <summary>
    /// Same callbacks as RequestAd_Default, storing the result in the same adId.
    /// </summary>
    public void RequestAd_Challenge(string zone, bool cached)
    {
        Tapsell.TapsellPlus
            .RequestAd(zone, result =>
            {
                Debug.Log("Action: onAdAvailable");
                adId = result;

                OnVideoAdsAvailable();

                SetMessageLog("onAdAvailable , " + result);
            },
                    (code, message) =>
                    {
                        Debug.Log("onError");
                        videoAdsStatus.videoAdsAvailable = false;
                        canReconnectToVideo = true;
                        SetMessageLog("onError");
                    },
                    () =>
                    {
                        Debug.Log("No Ad Available");
                        OnVideoAdsNoAvailable();
                        videoAdsStatus.videoAdsAvailable = false;
                        SetMessageLog("onNoAdAvailable");
                    },
                    () =>
                    {
                        Debug.Log("No Network");
                        videoAdsStatus.videoAdsAvailable = false;
                        canReconnectToVideo = true;
                        SetMessageLog("onNoNetwork");
                    }
            );
    }

    /// <summary>
    /// Requests a fullscreen ad; only a fill is handled, and it sets adId_fullscreen and
    /// fullscreenAdReady.
    /// </summary>
    public void RequestAd_Level(string zone, bool cached)
    {
        fullscreenAdReady = false;

        Tapsell.TapsellPlus
            .RequestAd(zone, result =>
                    {
                        Debug.Log("Action: onAdAvailable");
                        adId_fullscreen = result;

                        SetMessageLog("onAdAvailable: " + result);
                        fullscreenAdReady = true;
                    },
                    null,
                    null,
                    null
            );
    }

    /// <summary>
    /// On a successful getBannerAdsEvent roll the native request is deferred about 15 seconds
    /// through Plus9GamesBanner, otherwise it is sent now.
    /// </summary>
    void BuildBanner()
    {
        if (getBannerAdsEvent)
        {
            StartCoroutine(Plus9GamesBanner());
        }

        else
        {           
            TapsellBanner();
        }
    }

    /// <summary>
    /// In the menu only the first banner is requested; in a level the second is always requested
    /// and the first only right after a level is completed.
    /// </summary>
    void TapsellBanner()
    {
        if (GameManager._interface)
        {
            if (GameManager._interface.mainMenu)
            {
                requestNativeBannerAd();
            }

            else
            {
                if (GameManager._interface.completedLevelNow)
                {
                    requestNativeBannerAd();
                }

                requestNativeBannerAd2();
            }
        }
    }

    public bool serverMessageTest;

    /// <summary>
    /// Fills nativeAd from the zone chosen by SetupNativeBanner. It returns early when GetGamePay
    /// is true, when menu banners are off or all banners are closed, and off Android.
    /// </summary>
    public void requestNativeBannerAd()
    {
        if (InAppScript._inapp.GetGamePay())
        { return; }

        if (!onMenuNativeBanner || onCloseBanners) { return; }

        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        // If the SDK call throws, the request is tried again through Plus9GamesBanner after about
        // 15 seconds.
        try
        {
            Tapsell.TapsellPlus
                .RequestNativeBannerAD(this, hameNama_zoneid_main, result =>
                {
                    Debug.Log("Action: onNativeRequestFilled");
                    SetMessageLog("nativeAd: onAdAvailable");
                    nativeAd = result;
                },
                        code =>
                        {
                            Debug.Log("Error: " + code);
                            SetMessageLog("nativeAd: onError - " + code);
                        },
                        () =>
                        {
                            Debug.Log("No Ad Available");
                            SetMessageLog("nativeAd: onNoAdAvailable");
                        },
                        () =>
                        {
                            Debug.Log("No Network");
                            SetMessageLog("nativeAd: onNoNetwork");
                        }
                );
        }

        catch
        {
            StartCoroutine(Plus9GamesBanner());
        }
    }

    /// <summary>
    /// Like requestNativeBannerAd but fills nativeAd2 from the windows zone, and it is also skipped
    /// while GameCenter.challengeTimer is set.
    /// </summary>
    public void requestNativeBannerAd2()
    {
        if (InAppScript._inapp.GetGamePay())
        { return; }

        if (!onWindowsNativeBanner || onCloseBanners || GameCenter.challengeTimer) { return; }

        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        try
        {
            Tapsell.TapsellPlus
                .RequestNativeBannerAD(this, hameNama_zoneid_b, result =>
                {
                    Debug.Log("Action: onNativeRequestFilled");
                    SetMessageLog("nativeAd: onAdAvailable");
                    nativeAd2 = result;
                },
                        code =>
                        {
                            Debug.Log("Error: " + code);
                            SetMessageLog("nativeAd: onError - " + code);
                        },
                        () =>
                        {
                            Debug.Log("No Ad Available");
                            SetMessageLog("nativeAd: onNoAdAvailable");
                        },
                        () =>
                        {
                            Debug.Log("No Network");
                            SetMessageLog("nativeAd: onNoNetwork");
                        }
                );
        }

        catch
        {
            StartCoroutine(Plus9GamesBanner());
        }
    }

    #region General methods for showing native and banner ads

    public void ShowBannerAd()
    {
    }

    public void HideBannerAd()
    {
    }

    #endregion

    /// <summary>
    /// Reward mode of the video being played: 1 grants coins, 2 starts the daily challenge, -1
    /// means none pending.
    /// </summary>
    private int mode_play = -1;

    /// <summary>
    /// Shows the rewarded video held in adId and records the mode so OnVideoAdsConfirmed can grant
    /// the matching reward. The status flags are reset first so readers do not see the result of
    /// the previous video.
    /// </summary>
    public void OnPlayVideoAds(int mPlay)
    {
        mode_play = mPlay;
        Debug.Log("Open Video!");

        videoAdsStatus.videoAdsPlayFailed = false;
        videoAdsStatus.videoAdsIsDone = false;
        InAppScript._inapp.openPortPurchase = true;

        Tapsell.TapsellPlus
                .ShowAd(adId, (code, message) =>
                {
                    SetMessageLog("OnError: " + code + " , " + message);
                },
                onClose =>
                {
                    // Closing the ad goes through the failure path, which also asks for the next
                    // video.
                    OnVideoAdsFailed();
                    OnVideoAdsChecking();
                },
                (result, reward) =>
                {
                    SetMessageLog("" + "A.onFinished, adId:" + result + ", rewarded:" + reward);
                });

        // The reward callback, registered again on each play, is what grants the reward through
        // OnVideoAdsConfirmed.
        Tapsell.TapsellPlus.SetRewardCallback((result, reward) =>
        {
            canReconnectToVideo = true;
            Debug.Log("" + "B.onFinished, adId:" + result + ", rewarded:" + reward);
            SetMessageLog("B.onFinished, adId:" + result + ", rewarded:" + reward);

            OnVideoAdsConfirmed();
        });

    }

    /// <summary>
    /// Shows whatever fullscreen ad ID RequestAd_Level last stored; called by
    /// TapsellFullscreenBanner once the fill arrives.
    /// </summary>
    public void ShowAds()
    {
        Debug.Log("Open Ads!");
        Tapsell.TapsellPlus
                .ShowAd(adId_fullscreen, null, null, null);
    }

    /// <summary>
    /// Lets GameManager update its free-hint UI from the new video state; it is called after every
    /// availability change.
    /// </summary>
    public void RefreshItemsVideo()
    {
        GameManager._interface.SetupFreeHint();
    }

    /// <summary>
    /// Called from the fill callback: marks a video ready and re-enables requests.
    /// </summary>
    void OnVideoAdsAvailable()
    {
        canReconnectToVideo = true;
        videoAdsStatus.videoAdsAvailable = true;
        videoAdsStatus.videoAdsPlayFailed = false;

        RefreshItemsVideo();
    }

    /// <summary>
    /// Grants a confirmed reward. The view is counted and the timer restarted before the new check,
    /// so with video_max_timer 60 the immediate request is refused and a later poll retries once 60
    /// seconds have passed.
    /// </summary>
    void OnVideoAdsConfirmed()
    {
        canReconnectToVideo = true;

        videoAdsStatus.videoAdsIsDone = true;
        videoAdsStatus.videoAdsAvailable = false;
        videoAdsStatus.videoAdsPlayFailed = false;

        SetVideoPlayTime();
        OnVideoAdsChecking();

        RefreshItemsVideo();

        // Copied before mode_play is reset to -1 so send_videoad_detail still receives the mode
        // that was played.
        int playedMode = mode_play;

        if (mode_play == 1)
        {
            StartCoroutine(CompletedVideoAdsEvent());
        }

        // Mode 2 starts the challenge at once, increments both replay counters on
        // GameCenter.new_chtag, saves them and sends the details.
        if (mode_play == 2)
        {
            GameManager._interface.LoadingPanel(true);

            GameManager._interface.StartChallengeFast();

            GameCenter.new_chtag.re_video++;
            GameCenter.new_chtag.re_today_free++;

            GameManager._interface.SaveChallengeTags();
            GameManager._interface.send_challenge_detail("repray_free");
        }

        mode_play = -1;

        // "vads" is a running total for the tag sent below, separate from the "dvt" count that
        // caps views.
        int videoAdsCount = PlayerPrefs.GetInt("vads", 0);
        videoAdsCount += 1;
        PlayerPrefs.SetInt("vads", videoAdsCount);

        GameCenter.SendTag("VideoAds", videoAdsCount);

        GameManager._interface.send_videoad_detail(playedMode);
    }

    /// <summary>
    /// Pressing Q logs a roll in 0..3998 and its thousand bucket, 0 to 3; nothing else uses it.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Q))
        {
            int roll = UnityEngine.Random.Range(0, 3999);
            Debug.Log(roll + " , " + Mathf.FloorToInt(roll / 1000f));
        }
    }

    /// <summary>
    /// Marks playback failed so the UI can react, while re-enabling requests for the next poll.
    /// </summary>
    void OnVideoAdsNoAvailable()
    {
        canReconnectToVideo = true;
        videoAdsStatus.videoAdsPlayFailed = true;

        RefreshItemsVideo();
    }

    /// <summary>
    /// Used when the video closes; besides the flags it triggers a new request check and a UI
    /// refresh.
    /// </summary>
    void OnVideoAdsFailed()
    {
        canReconnectToVideo = true;

        videoAdsStatus.videoAdsPlayFailed = true;

        FailedVideoAdsEvent();
    }

    /// <summary>
    /// Shows an info window with only an OK button, identified by "Hints_VideoAds_Open"; it starts
    /// no ad itself.
    /// </summary>
    public void OpenVideoWindows()
    {
        msgClass mOption = new msgClass();

        mOption.message_id = "Hints_VideoAds_Open";
        mOption.title_text = "راهنمایی رایگان";
        mOption.ok_button_text = "قبول";
        mOption.cancel_button = false;

        mOption.description_text = "ویدئو تبلیغاتی ببین و سکه جایزه ببر تا بتونی راهنمای بیشتری بگیری!";


        MessageScript._message.ShowNewMessage(mOption);
    }

    public void Cht_OpenVideoWindows()
    {
        msgClass mOption = new msgClass();

        mOption.message_id = "Replay_VideoAds_Open";
        mOption.title_text = "چالش روزانه";
        mOption.ok_button_text = "قبول";
        mOption.cancel_button = false;

        mOption.description_text = "ویدئو تبلیغاتی ببین و چالش روزانه را شروع کن!";

        MessageScript._message.ShowNewMessage(mOption);
    }

    /// <summary>
    /// Mode 1 reward: after half a second, animates 40 coins from the message window's coin
    /// position and shows a window with the coin amount.
    /// </summary>
    IEnumerator CompletedVideoAdsEvent()
    {
        yield return new WaitForSeconds(0.5f);

        int addCoins = 40;

        Vector3 addPos = MessageScript._message.transformCoins.position;

        StartCoroutine(GameManager._interface.AddCoins(addCoins, addPos, new Vector3(1.45f, 1.45f, 1.45f), true));

        msgClass mOption = new msgClass();

        mOption.message_id = "VideoAds";
        mOption.title_text = "ویدئو";
        mOption.ok_button_text = "قبول";
        mOption.cancel_button = false;
        mOption.coins_ui = true;

        mOption.description_text = "تبریک!\nجایزه را گرفتی";
        mOption.coins_ui_text = "+" + addCoins;

        MessageScript._message.ShowNewMessage(mOption);
    }

    public void FailedVideoAdsEvent()
    {
        OnVideoAdsChecking();
        RefreshItemsVideo();
    }

    #region evrevio games
    public bool plus9Banner;

    /// <summary>
    /// Deferred native banner request: waits one frame plus 15 seconds, then runs the normal
    /// TapsellBanner choice.
    /// </summary>
    public IEnumerator Plus9GamesBanner()
    {
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(15f);

        TapsellBanner();
    }

    #endregion

    /// <summary>
    /// Downloads the remote config, picks the settings block for this app version, applies it to
    /// GameCenter, GameManager and this class, and then may fetch and show a message file. Each
    /// download is polled once per frame until get_response becomes nonzero, and an empty body ends
    /// the coroutine.
    /// </summary>
    public IEnumerator ServerMessageUpdate()
    {
        loadMessageData = false;

        sr_msg_man main_message = new sr_msg_man();
        main_message.old_message = new sr_msg();
        main_message.new_message = new sr_msg();

        get_com new_com = new get_com();

        string url = "https://messages.example/server/messages/fn_message.json";

        if (GameCenter.googleplay_support)
        {
            url = "https://messages.example/server/messages/fn_message_googleplay.json";
        }
        
        bool is_done = false;

        new_com.SetURL(url);

        while (!is_done)
        {
            if (new_com.get_response == 0)
            {
                is_done = false;
            }

            else
            {
                is_done = true;
            }

            yield return new WaitForEndOfFrame();
        }

        // An empty response stops everything, leaving the previous settings and loadMessageData
        // false.
        if (new_com.get_content == string.Empty) { yield break; }

        Debug.Log("Message: " + new_com.get_content);

        main_message = JsonUtility.FromJson<sr_msg_man>(new_com.get_content);

        yield return new WaitForEndOfFrame();

        var versionText = "Version " + Application.version;

        string main_file = string.Empty;

        var message_ok = main_message.new_message;

        bool act_old = false;
        if (GameManager._interface)
        { GameManager._interface.newUpdateButton.SetActive(false); }

        // new_message applies only when its last_version equals "Version " plus
        // Application.version, for example "Version 1.4" for app version 1.4; any other version
        // uses old_message and shows the update button.
        if (versionText != main_message.new_message.last_version)
        {
            message_ok = main_message.old_message;

            act_old = true;

            if (GameManager._interface)
            { GameManager._interface.newUpdateButton.SetActive(true); }
        }

        main_file = message_ok.message_file;

        Debug.Log("Message: " + message_ok.enabled);

        GameCenter.max_video_ads = message_ok.video_ads;
        video_max_timer = message_ok.video_ads_time;

        GameManager.startupNewBanner = message_ok.level_start_banners;

        // The level start banner count never goes below 5; a config value of 2 becomes 5.
        if (GameManager.startupNewBanner <= 5)
        {
            GameManager.startupNewBanner = 5;
        }

        GameManager.videoProcessLevel = message_ok.video_ads_start;

        GameCenter.zarinpal_method = message_ok.zarinpal_method;

        GameCenter.package_installed = message_ok.package_installed;

        // Calls PackageInstalled two seconds later, after package_installed has been stored.
        Invoke("PackageInstalled", 2f);

        // The saved offer is loaded before the config is compared with it; "{ }" gives a fresh
        // default storeT when nothing is saved.
        string offer_json = GameCenter.LoadGame("offst", "{ }");
        GameManager.offer_store = JsonUtility.FromJson<storeT>(offer_json);

        string offer_id = GameManager.offer_store.id;

        Debug.Log("hint_offer_id: " + offer_id + " , " + message_ok.hint_offer_id + " , " + message_ok.hint_show_timer);

        if (message_ok.hint_offer_active)
        {
            GameManager.hint_show_timer = message_ok.hint_show_timer;

            // Only a new, non-empty offer ID changes the saved offer; the same ID leaves it as
            // stored.
            if (message_ok.hint_offer_id != offer_id && message_ok.hint_offer_id != string.Empty)
            {
                GameManager.offer_store.count = message_ok.hint_offer_discount;

                // Without a "HintOffer_" key the full offer is rewritten; with it, only the ID is
                // updated.
                if (!GameCenter.groupKeyStore.Contains("HintOffer_"))
                {
                    DateTime act_date = GameManager.StringToDateTime(message_ok.hint_offer_date);

                    int actCompare = DateTime.Compare(DateTime.Now, act_date);

                    bool step_a = false;

                    // With date support, endTime is true once the configured date has passed.
                    // Without it, the offer gets an end date hint_offer_time seconds from now,
                    // formatted by the current culture, and endTime false.
                    if (actCompare >= 0 && message_ok.hint_date_support)
                    {
                        step_a = true;
                    }

                    if (!message_ok.hint_date_support)
                    {
                        step_a = false;
                        message_ok.hint_offer_date = System.DateTime.Now.AddSeconds(message_ok.hint_offer_time).ToString();
                    }

                    Debug.Log("actDate: " + actCompare);

                    GameManager.offer_store.date = message_ok.hint_offer_date;
                    GameManager.offer_store.time = message_ok.hint_offer_time;
                    GameManager.offer_store.id = message_ok.hint_offer_id;
                    GameManager.offer_store.endTime = step_a;
                    GameManager.offer_store.type = "windows";

                    string json_save = JsonUtility.ToJson(GameManager.offer_store);

                    GameCenter.SaveGame("offst", json_save);
                }

                else
                {
                    GameManager.offer_store.id = message_ok.hint_offer_id;
                    string json_save = JsonUtility.ToJson(GameManager.offer_store);

                    GameCenter.SaveGame("offst", json_save);
                }
            }
        }

        else if (GameManager.offer_store.type != "noti")
        {
            // An inactive offer deletes the saved one unless its type is "noti".
            GameManager.offer_store = null;
            GameCenter.DeleteKey("offst");
        }

        GameManager.free_replay = message_ok.free_challenge;

        // The daily challenge opens at startup from config only while no replay has been used
        // today.
        if (GameCenter.new_chtag.re_today <= 0)
        {
            GameManager.displayChallengeStartup = message_ok.open_challenge;
        }

        Debug.Log("max_video_ads: " + GameCenter.max_video_ads);

        mobile_ads.evrevio_banner_ads = message_ok.evrevio_banner_ads;

        mobile_ads.onMenuNativeBanner = message_ok.menu_banner;
        mobile_ads.onWindowsNativeBanner = message_ok.windows_banner;
        mobile_ads.onLevelFullscreenBanner = message_ok.level_banner;

        GameManager.fu_admax = message_ok.level_counter_banner;
        GameManager.ful_adtime = message_ok.pause_timer_banner;

        newNativeAdsTime_a = message_ok.ads_timer;
        newNativeAdsTime_b = message_ok.ads_pause_timer;

        // A missing or zero ads_timer falls back to 60 seconds; ads_pause_timer is taken as is.
        if (newNativeAdsTime_a <= 0)
        {
            newNativeAdsTime_a = 60;
        }

        if (GameManager._interface)
        {
            if (GameManager._interface.naitveAdsPanel)
                if (!message_ok.menu_banner)
                {
                    GameManager._interface.naitveAdsPanel.gameObject.SetActive(false);
                }

            if (!message_ok.windows_banner && GameManager._interface.naitveAds2Panel)
            {
                GameManager._interface.naitveAds2Panel.gameObject.SetActive(false);
            }

            if (GameManager._interface.naitveAds2Panel)
            {
                GameManager._interface.naitveAds2Panel.gameObject.SetActive(false);
            }
        }
        
        GameCenter.newuser_shop_package = message_ok.newuser_shop_package;
        GameCenter.newuser_shop_level = message_ok.newuser_shop_level;
        GameCenter.newuser_package_time = message_ok.newuser_package_time;

        GameCenter.special_shop_package_id = message_ok.special_shop_package_id;
        GameCenter.special_shop_package = message_ok.special_shop_package;
        GameCenter.special_shop_shortname = message_ok.special_shop_shortname;
        GameCenter.special_shop_name = message_ok.special_shop_name;

        GameCenter.push_new_update = message_ok.push_new_update;

        // Settings are applied at this point, before the optional message download below.
        loadMessageData = true;

        // Test mode forces the message on and, below, bypasses both date checks; it is reset only
        // after a message is shown.
        if (serverMessageTest)
        {
            message_ok.enabled = true;
        }

        if (!message_ok.enabled) { yield break; }

        // Relative file name from the selected settings block, fetched the same way as the config.
        url = "https://messages.example/server/messages/" + main_file;

        is_done = false;

        new_com.SetURL(url);

        while (!is_done)
        {
            if (new_com.get_response == 0)
            {
                is_done = false;
            }

            else
            {
                is_done = true;
            }

            yield return new WaitForEndOfFrame();
        }

        is_done = false;

        if (new_com.get_content == string.Empty) { yield break; }

        string content_file = new_com.get_content;

        yield return new WaitForSeconds(0.25f);

        // Waits until no other window blocks opening, checking twice with a short gap.
        if (GameManager._interface)
        {
            while (GameManager._interface.pauseToOpenNewWindows)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(0.15f);

            while (GameManager._interface.pauseToOpenNewWindows)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        Debug.Log(message_ok.start_date);

        msgClass mOption = new msgClass();

        // The date window applies only when end_date is set; without it the message shows every
        // time.
        if (message_ok.end_date != string.Empty)
        {
            bool method = GetCompareDate(message_ok.end_date);

            if (serverMessageTest)
            {
                method = false;
            }

            // After end_date the message is not shown.
            if (method)
            {
                yield break;
            }

            method = GetCompareDate(message_ok.start_date);

            if (serverMessageTest)
            {
                method = false;
            }

            // After start_date it is shown once: the window saves start_date under "gdstr", and a
            // later run finds the match and stops. Before start_date it shows without saving.
            if (method)
            {
                var actGet = PlayerPrefs.GetString("gdstr", string.Empty);

                if (actGet != message_ok.start_date)
                {
                    mOption.button_save_name = "gdstr";
                    mOption.button_save_data = message_ok.start_date;
                }

                else
                {
                    yield break;
                }
            }
        }

        yield return new WaitForSeconds(0.25f);

        mOption.cancel_button = false;
        mOption.message_id = message_ok.message_id;
        mOption.title_text = message_ok.message_title;
        mOption.ok_button_text = message_ok.message_button;
        mOption.windows_scale = message_ok.message_scale;
        mOption.text_box = false;
        mOption.line_box = true;
        mOption.hand_tutorial = true;
        mOption.adv_title_text = message_ok.message_text;
        mOption.adv_description_text = content_file;
        
        // Kept so the window's button handler can read the event after the window opens.
        message_buttonEvent = message_ok.button_event;

        MessageScript._message.ShowNewMessage(mOption);

        serverMessageTest = false;
    }

    /// <summary>
    /// Returns true only when now is strictly later than the parsed date; an equal time counts as
    /// not past. Convert.ToDateTime parses with the current culture and throws FormatException on
    /// text it cannot read.
    /// </summary>
    public bool GetCompareDate(string old_date)
    {
        bool isPast = false;
        var new_date = DateTime.Now;

        string act_old = old_date;

        var act_store = Convert.ToDateTime(act_old);

        var actCompare = DateTime.Compare(new_date, act_store);
        Debug.Log("Store: " + old_date + " , Compare: " + actCompare);

        if (actCompare > 0)
        {
            isPast = true;
        }

        return isPast;
    }

    /// <summary>
    /// Runs through Invoke from ServerMessageUpdate; skipped when no StartupGame instance exists.
    /// </summary>
    void PackageInstalled()
    {
        if (StartupGame._startupGame)
        {
            StartupGame._startupGame.PackageInstalled();
        }
    }
}

/// <summary>
/// Video state shared with other scripts; a new instance has all flags false.
/// </summary>
[System.Serializable]
public class vdStatus
{
    public bool videoAdsAvailable;
    public bool videoAdsPlayFailed;
    public bool videoAdsIsDone;

    public vdStatus()
    {
        videoAdsAvailable = false;
        videoAdsPlayFailed = false;
        videoAdsIsDone = false;
    }
}

/// <summary>
/// Serializable shapes for JsonUtility, which maps only public fields; banner_detail in MobileAds
/// is typed as ban_sho.
/// </summary>
[Serializable]
public class ban_det
{
    public bool status;

    public int price;

    public string server;

    public ban_op[] banner;
}

[Serializable]
public class ban_op
{
    public int id;

    public bool status;

    public string name;

    public string title;

    public string text;

    public string button;

    public string url;

    public int price;

    public int clicks;
}

[Serializable]
public class ban_sho
{
    public bool status;

    public string name;

    public string title;

    public string text;

    public string button;

    public string url;

    public int view;

    public int clicks;
}

[Serializable]
public class ban_dis
{
    public string title;

    public string text;

    public string button;

    public string url;

    public string icon;

    public string image;
}
