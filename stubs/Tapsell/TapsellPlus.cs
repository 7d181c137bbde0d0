// Stands in for the Tapsell Plus ad SDK: every ad is available, a shown video always completes, native ads carry plain textures.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tapsell
{
    /// <summary>A filled native banner ad.</summary>
    public class TapsellPlusNativeBannerAd
    {
        public string adId;
        public string zoneId;
        public string title;
        public string description;
        public string callToActionText;
        public Texture2D iconImage;
        public Texture2D landscapeImage;

        public string getTitle() => title;
        public string getDescription() => description;
        public string getCallToAction() => callToActionText;
        public Texture2D getIcon() => iconImage;
        public Texture2D getLandscapeBannerImage() => landscapeImage;

        public void onShown()
        {
            TapsellPlus.Record("native ad shown (report): " + adId);
        }

        public void onClicked()
        {
            TapsellPlus.Record("native ad clicked (report): " + adId);
        }
    }

    /// <summary>Like the SDK, a kept MonoBehaviour that hands the ad network's answers to the game on a later frame.</summary>
    public class TapsellPlus : MonoBehaviour
    {
        /// <summary>What the SDK was asked and answered, newest last.</summary>
        public static readonly List<string> Log = new List<string>();

        static TapsellPlus instance;
        static Action<string, bool> rewardCallback;
        static int nextAd;

        internal static void Record(string s) { lock (Log) Log.Add(s); Debug.Log("Tapsell: " + s); }

        static string NewAdId() => "ad-" + (++nextAd);

        static void Later(Action action)
        {
            if (!instance)
            {
                var go = new GameObject("TapsellPlus");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TapsellPlus>();
            }
            instance.StartCoroutine(NextFrame(action));
        }

        static IEnumerator NextFrame(Action action)
        {
            yield return null;
            action();
        }

        /// <summary>
        /// Both keys are ignored and nothing is set up here, so calls made before Initialize work
        /// the same. The real SDK sets itself up with the app key.
        /// </summary>
        public static void Initialize(string key1, string key2)
        {
            Record("initialize");
        }

        public static void EnableDebug()
        {
            Record("debug on");
        }

        /// <summary>
        /// Only onAvailable is ever called. onError, onNoAdAvailable and onNoNetwork never fire,
        /// while the real SDK reports failed requests through them.
        /// </summary>
        public static void RequestAd(string zoneId, Action<string> onAvailable, Action<int, string> onError,
            Action onNoAdAvailable, Action onNoNetwork)
        {
            string id = NewAdId();
            Record("request " + zoneId + " -> " + id);
            Later(() => onAvailable?.Invoke(id));
        }

        /// <summary>Shows the ad, which plays to its end: then the finished callback and the reward callback, then the close callback.</summary>
        public static void ShowAd(string adId, Action<int, string> onError, Action<string> onClosed, Action<string, bool> onFinished)
        {
            Record("show " + adId);
            Later(() =>
            {
                Record("rewarded " + adId);
                onFinished?.Invoke(adId, true);
                rewardCallback?.Invoke(adId, true);
                Record("closed " + adId);
                onClosed?.Invoke(adId);
            });
        }

        public static void SetRewardCallback(Action<string, bool> onReward)
        {
            rewardCallback = onReward;
        }

        public static void RequestNativeBannerAD(MonoBehaviour owner, string zoneId, Action<TapsellPlusNativeBannerAd> onFilled,
            Action<string> onError, Action onNoAdAvailable, Action onNoNetwork)
        {
            var ad = new TapsellPlusNativeBannerAd
            {
                adId = NewAdId(),
                zoneId = zoneId,
                title = "تبلیغ نمونه",
                description = "یک تبلیغ نمونه برای این جایگاه",
                callToActionText = "نصب",
                iconImage = new Texture2D(64, 64),
                landscapeImage = new Texture2D(640, 360),
            };
            Record("native request " + zoneId + " -> " + ad.adId);
            Later(() => onFilled?.Invoke(ad));
        }

        public static void onNativeBannerAdClicked(string adId)
        {
            Record("native ad clicked: " + adId);
        }
    }
}
