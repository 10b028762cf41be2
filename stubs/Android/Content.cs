// Stand-in for Android.Content and Android.Content.PM: contexts, intents, services and the package manager of the stand-in phone.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Stubs;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NfcService = "nfc";
        public const string AlarmService = "alarm";
        public const string ActivityService = "activity";
        public const string TelephonyService = "phone";
        public const string NotificationService = "notification";
        public const string ConnectivityService = "connectivity";
        public const string VibratorService = "vibrator";

        public virtual string PackageName => Host.Manifest.Package;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public PackageManager PackageManager { get; } = new PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.Lang.Object GetSystemService(string name) => Host.SystemService(name);

        /// <summary>Starting an activity prints it; a null intent throws, as on Android.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent == null)
                throw new Java.Lang.NullPointerException("intent");
            Host.Print("[start] " + (intent.Action ?? intent.Component?.FullName) + (intent.Data == null ? "" : " " + intent.Data));
        }

        public bool BindService(Intent service, IServiceConnection connection, Bind flags) => Host.BindService(this, service, connection);
    }

    public class ContextWrapper : Context { }

    public class ContentResolver : Java.Lang.Object { }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000 }

    [Flags]
    public enum Bind { AutoCreate = 1 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionCall = "android.intent.action.CALL";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The context is ignored, and Component holds the .NET type. On Android, Component is a
        /// ComponentName built from the context's package and the class.
        /// </summary>
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Type Component { get; }
        /// <summary>
        /// Android returns a Bundle that carries the extras that were put in. This stub returns an
        /// empty Bundle whenever any extra exists, so the extras can only be read through the
        /// Get…Extra methods.
        /// </summary>
        public Bundle Extras => extras.Count == 0 ? null : new Bundle();

        // Flags and categories change nothing on the stand-in phone.
        public Intent AddFlags(ActivityFlags flags) => this;
        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent AddCategory(string category) => this;
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, byte[] value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public byte[] GetByteArrayExtra(string name) => extras.TryGetValue(name, out var v) ? v as byte[] : null;
    }

    /// <summary>The filter that foreground dispatch takes (the manifest filter is Android.App.IntentFilterAttribute).</summary>
    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>Only the app itself is installed on the stand-in phone.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>
        /// The flags are ignored, and only PackageName and VersionName are filled in.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Host.Manifest.Package)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = Host.Manifest.VersionName };
        }

        /// <summary>
        /// This gives a bare MAIN intent with no launcher category and no component. Android
        /// returns an intent aimed at the package's launcher activity.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == Host.Manifest.Package ? new Intent(Intent.ActionMain) : null;
    }
}
