// Stands in for the Android local-notification plug-in: schedules are recorded (a newer one replaces the same id) and printed.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public class Scheduled
    {
        public int id;
        public long delayMs;
        public DateTime due;
        public string title;
        public string message;
        public string channel;
    }

    /// <summary>Notifications waiting to be shown.</summary>
    public static readonly List<Scheduled> Pending = new List<Scheduled>();
    /// <summary>Every call, newest last.</summary>
    public static readonly List<string> Log = new List<string>();

    /// <summary>
    /// Only recorded here: bgColor, sound, vibrate, lights, bigIcon and soundName are ignored and
    /// nothing is shown, whereas the plug-in posts a notification using them.
    /// </summary>
    public static int SendNotification(int id, long delayMs, string title, string message, Color32 bgColor,
        bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string soundName = null,
        string channel = "default")
    {
        Pending.RemoveAll(n => n.id == id);
        var n = new Scheduled { id = id, delayMs = delayMs, due = DateTime.Now.AddMilliseconds(delayMs), title = title, message = message, channel = channel };
        Pending.Add(n);
        Record("notification " + id + " in " + TimeSpan.FromMilliseconds(delayMs) + ": " + message);
        return id;
    }

    public static void CancelNotification(int id)
    {
        Pending.RemoveAll(n => n.id == id);
        Record("notification " + id + " cancelled");
    }

    static void Record(string s) { Log.Add(s); Debug.Log("LocalNotification: " + s); }
}
