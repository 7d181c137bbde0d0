// Stands in for the rate-the-game plug-in: opens the app's market page or its comment page (recorded by Application.OpenURL).
using System.Collections.Generic;
using UnityEngine;

namespace RateGame
{
    public static class AndroidClass
    {
        public static string appPackageName;
        public static string gameDeveloperName;
        public static readonly List<string> Log = new List<string>();

        public static void LaunchApp()
        {
            Log.Add("app " + appPackageName);
            Application.OpenURL("bazaar://details?id=" + appPackageName);
        }

        public static void LaunchComments()
        {
            Log.Add("comments " + appPackageName);
            Application.OpenURL("bazaar://comment?id=" + appPackageName);
        }
    }
}
