// Stands in for the push/analytics service (user tags, analytics events, the push user id): records and prints.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Push
{
    public static class PushService
    {
        /// <summary>Every tag and event sent, newest last: "tag key=value" or "event category|action|label|value".</summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>The user's tags as the service keeps them.</summary>
        public static readonly Dictionary<string, string> Tags = new Dictionary<string, string>();
        static string userId;

        /// <summary>The push user id: env PUSH_USER_ID, else a stable id made from the device id.</summary>
        public static string UserId
        {
            get
            {
                if (userId == null)
                {
                    userId = Environment.GetEnvironmentVariable("PUSH_USER_ID");
                    if (string.IsNullOrEmpty(userId))
                        userId = new Guid(MD5.HashData(Encoding.UTF8.GetBytes("push:" + SystemInfo.deviceUniqueIdentifier))).ToString();
                }
                return userId;
            }
        }

        public static void SendTag(string key, string value)
        {
            lock (Log) { Tags[key] = value; Log.Add("tag " + key + "=" + value); }
            Debug.Log("Push: tag " + key + " = " + value);
        }

        public static void SendEvent(string category, string action, string label, long value)
        {
            lock (Log) Log.Add("event " + category + "|" + action + "|" + label + "|" + value);
            Debug.Log("Analytics: " + category + " / " + action + " / " + label + " / " + value);
        }

        public static void GetUserId(Action<string> callback)
        {
            callback?.Invoke(UserId);
        }
    }
}
