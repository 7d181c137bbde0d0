// Stands in for Unity's Android Java bridge (AndroidJavaClass/AndroidJavaObject/AndroidJavaRunnable) and the device behind it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    /// <summary>A Java object on a plain device: it knows the few Android classes the game calls and prints what the device would do.
    /// Installed apps: the comma-separated package names in env var ANDROID_INSTALLED_PACKAGES.</summary>
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>What the device did (toasts shown, activities started), newest last.</summary>
        public static readonly List<string> DeviceLog = new List<string>();

        readonly string className;
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        string action, type, data;
        AndroidJavaObject inner;     // a chooser's wrapped intent
        object value;                // java.lang.String, Uri, Toast text

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (args != null && args.Length > 0)
            {
                if (className == "android.content.Intent") { action = Str(args[0]); if (args.Length > 1) data = Str(args[1]); }
                else value = args[0];
            }
        }

        public override string ToString() => value != null ? Str(value) : className;

        static string Str(object o) => o is AndroidJavaObject j ? j.ToString() : o?.ToString();

        static void Record(string s) { lock (DeviceLog) DeviceLog.Add(s); Debug.Log(s); }

        public static bool IsInstalled(string package)
        {
            string list = Environment.GetEnvironmentVariable("ANDROID_INSTALLED_PACKAGES") ?? string.Empty;
            foreach (string p in list.Split(',')) if (p.Trim() == package && package != string.Empty) return true;
            return false;
        }

        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Cast<T>(Invoke(methodName, args));
        public void CallStatic(string methodName, params object[] args) => InvokeStatic(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Cast<T>(InvokeStatic(methodName, args));
        public T GetStatic<T>(string fieldName) => Cast<T>(StaticField(fieldName));
        /// <summary>
        /// Dispose does nothing in this stub, while Unity's Dispose frees the underlying Java
        /// reference.
        /// </summary>
        public void Dispose() { }

        static T Cast<T>(object o)
        {
            if (o == null) return default(T);
            if (o is T t) return t;
            return (T)Convert.ChangeType(o, typeof(T));
        }

        object StaticField(string field)
        {
            switch (className + "." + field)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
                case "android.widget.Toast.LENGTH_SHORT": return 0;
                case "android.widget.Toast.LENGTH_LONG": return 1;
                case "android.content.Intent.ACTION_SEND": return "android.intent.action.SEND";
                case "android.content.Intent.ACTION_VIEW": return "android.intent.action.VIEW";
                case "android.content.Intent.EXTRA_TEXT": return "android.intent.extra.TEXT";
                case "android.content.Intent.EXTRA_SUBJECT": return "android.intent.extra.SUBJECT";
                case "android.content.Intent.FLAG_ACTIVITY_NEW_TASK": return 0x10000000;
            }
            // An unknown static field is logged and gives null here, whereas Unity throws an
            // AndroidJavaException.
            Debug.Log("Android: no static field " + className + "." + field);
            return null;
        }

        object InvokeStatic(string method, object[] args)
        {
            switch (className + "." + method)
            {
                case "android.widget.Toast.makeText":
                    return new AndroidJavaObject("android.widget.Toast", Str(args[1]));
                case "android.content.Intent.createChooser":
                    var chooser = new AndroidJavaObject("android.content.Intent", "android.intent.action.CHOOSER");
                    chooser.inner = args[0] as AndroidJavaObject;
                    chooser.extras["android.intent.extra.TITLE"] = Str(args.Length > 1 ? args[1] : null);
                    return chooser;
                case "android.net.Uri.parse":
                    return new AndroidJavaObject("android.net.Uri", Str(args[0]));
            }
            Debug.Log("Android: " + className + "." + method + " (not on this device)");
            return null;
        }

        object Invoke(string method, object[] args)
        {
            switch (method)
            {
                case "getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager");
                case "getApplicationContext": return new AndroidJavaObject("android.content.Context");
                case "getLaunchIntentForPackage":
                    string pkg = Str(args[0]);
                    return IsInstalled(pkg) ? new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN") { data = pkg } : null;
                // The runnable runs at once on the calling thread, while Unity queues it on the
                // Android UI thread.
                case "runOnUiThread": (args[0] as AndroidJavaRunnable)?.Invoke(); return null;
                case "show": if (className == "android.widget.Toast") { Record("Toast: " + Str(value)); return null; } break;
                case "toString": return ToString();
                case "setAction": action = Str(args[0]); return this;
                case "setType": type = Str(args[0]); return this;
                case "setData": data = Str(args[0]); return this;
                case "putExtra": extras[Str(args[0])] = args[1] is AndroidJavaObject o ? o.ToString() : args[1]; return this;
                case "addFlags": case "setFlags": case "setPackage": return this;
                case "startActivity": StartActivity(args[0] as AndroidJavaObject); return null;
            }
            // An unknown method is likewise logged and gives null instead of throwing as Unity
            // does, and so does every instance or static call that the switch does not name.
            Debug.Log("Android: " + className + "." + method + " (not on this device)");
            return null;
        }

        /// <summary>
        /// Nothing is launched. The intent, or the one a chooser wraps, is only written to
        /// DeviceLog and the console.
        /// </summary>
        static void StartActivity(AndroidJavaObject intent)
        {
            if (intent == null) return;
            var shown = intent.inner ?? intent;
            if (shown.action == "android.intent.action.SEND")
            {
                shown.extras.TryGetValue("android.intent.extra.TEXT", out object text);
                Record("Share (" + shown.type + "): " + text);
            }
            else if (shown.action == "android.intent.action.VIEW") Record("Open: " + shown.data);
            else Record("Start activity: " + shown.action + " " + shown.data);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
