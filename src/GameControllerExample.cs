/*
 * Sets up the app once per run: Awake lowers the screen resolution and publishes the instance
 * through a static field, and Start keeps the object across scenes and reschedules a reminder
 * notification. Notification calls go to LocalNotification, and any exception they throw is
 * swallowed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

    public class GameControllerExample : MonoBehaviour
    {
        public static GameControllerExample _notification;
        static string extraMessage = null;

        public GameControllerExample()
        {

        }

        private bool get_request;
        static bool runOnceOnStartup;
        static List<Dictionary<string, string>> addNotification;

        void Awake()
        {
            StartupGame();
            _notification = this;
        }
        //-------------------------------------- LOCAL NOTIFICATION
        void Start()
        {
            DontDestroyOnLoad(gameObject);
            try
            {
                string message = "🔍 چند روزه نیستی، بریم تو بازی؟";
                // Range over ints excludes 1000, so each message gets 500 of the 1000 possible
                // outcomes.
                if (UnityEngine.Random.Range(0, 1000) >= 500)
                {
                    message = "🎁 چند روزه نیستی، بریم جایزه امروز رو بگیریم؟";
                }
				// Cancelling id 2 first means each launch replaces the pending reminder instead of
				// adding another.
				LocalNotification.CancelNotification(2);
				LocalNotification.SendNotification(2, 518400000, null, message, new Color32(0xff, 0x44, 0x44, 255), true, false, true, null, "noti_a", "default");
            }
            catch
            {
            }

        }
        public void StartupGame()
        {
            // The flag is static, so instances created later skip the resize.
            if (runOnceOnStartup) return;

            int newWidth = Screen.width;
            int newHeight = Screen.height;

            // Tries divisors 1.0, 1.1 and so on up to 2.9, and keeps the first that brings the
            // height to 1280 or less. For example, 1080×1920 uses 1.5 and becomes 720×1280.
            // Heights above about 3712 match no divisor and keep their native size.
            for (int i = 0; i < 20; i++)
            {
                float divisor = 1 + 0.1f * i;
                if (newHeight / divisor <= 1280f)
                {
                    newWidth = (int)(newWidth / divisor);
                    newHeight = (int)(newHeight / divisor);
                    break;
                }
            }

            Screen.SetResolution(newWidth, newHeight, true, 50);
            runOnceOnStartup = true;
        }

        static void SetMessage(string str)
        {

        }

        public void SendLocalNotification(string text, DateTime sentAfter, string small_icon = "", string sound_name = "")
        {
            try
            {
				// Uses id 1 and a fixed delay, separate from the id 2 reminder.
				LocalNotification.SendNotification(1, 86400000, null, text, new Color32(0xff, 0x44, 0x44, 255), true, false, true, null, "noti_a", "default");
            }
            catch
            {
            }
        }
    }
