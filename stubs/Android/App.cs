// Stand-in for Android.App: activities, services, alarms, pending intents and notifications of the stand-in phone.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Stubs;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    /// <summary>The application object; Context is the app-wide context, created by the host.</summary>
    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : ContextWrapper
    {
        public Application Application => Android.App.Application.Context as Application;
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnUserInteraction() { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        // The host calls the lifecycle methods where Android would.
        internal void Create(Bundle bundle) => OnCreate(bundle);
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void NewIntent(Intent intent) => OnNewIntent(intent);
    }

    public enum StartCommandResult { NotSticky = 2 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
        /// <summary>
        /// These methods do nothing in this stub. On Android, StartForeground shows the
        /// notification and keeps the service in the foreground. StopForeground removes it.
        /// StopSelf stops the service and then calls OnDestroy.
        /// </summary>
        public void StartForeground(int id, Notification notification) { }
        public void StopForeground(bool removeNotification) { }
        public void StopSelf() { }
    }

    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);
    }

    [Flags]
    public enum PendingIntentFlags { NoCreate = 0x20000000, CancelCurrent = 0x10000000 }

    /// <summary>An intent to be sent later to a service, an activity or a receiver.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, Intent intent, bool service) { this.context = context; Intent = intent; this.service = service; }
        readonly Context context;
        readonly bool service;
        public Intent Intent { get; }

        /// <summary>
        /// The requestCode is ignored in this stub. Android uses the request code, together with
        /// the intent, to tell one pending intent from another.
        /// </summary>
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            flags.HasFlag(PendingIntentFlags.NoCreate) ? Host.PendingAlarm(intent) : new PendingIntent(context, intent, true);
        /// <summary>
        /// With NoCreate this always gives null in this stub. Android returns a matching pending
        /// intent when one already exists.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            flags.HasFlag(PendingIntentFlags.NoCreate) ? null : new PendingIntent(context, intent, false);
        // No broadcast is ever registered here, so a NoCreate look-up finds none.
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            flags.HasFlag(PendingIntentFlags.NoCreate) ? null : new PendingIntent(context, intent, false);

        public void Send()
        {
            if (service)
                Host.StartService(Intent);
            else
                context.StartActivity(Intent);
        }
    }

    public enum AlarmType { Rtc = 1 }

    public class AlarmManager : Java.Lang.Object
    {
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) =>
            Host.SetRepeatingAlarm(triggerAtMillis, intervalMillis, operation);
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningTaskInfo : Java.Lang.Object
        {
            public ComponentName TopActivity { get; set; }
        }

        /// <summary>Only the app runs on the stand-in phone.</summary>
        public IList<RunningTaskInfo> GetRunningTasks(int maxNum) =>
            new List<RunningTaskInfo> { new RunningTaskInfo { TopActivity = new ComponentName(Host.Manifest.Package, "MainActivity") } };

        public void KillBackgroundProcesses(string packageName) => Host.Print("[kill] " + packageName);
    }

    public class Notification : Java.Lang.Object
    {
        public Notification(int icon, string tickerText) { }
        internal string Title, Text;
        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            Title = contentTitle;
            Text = contentText;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// The id is ignored and each call only prints. On Android, a later Notify with the same id
        /// replaces the shown notification.
        /// </summary>
        public void Notify(int id, Notification notification) => Host.Print("[notification] " + notification.Title + ": " + notification.Text);
    }
}
