// Stand-in for the Android device that runs the app: its main thread, system services, service instances, alarms,
// the app's manifest and raw resources, and where its output lines and settings come from.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Stubs
{
    public static partial class Host
    {
        /// <summary>Receives each line the device prints ([toast], [vibrate], [sound], ...).</summary>
        public static Action<string> Output = Console.WriteLine;

        public static void Print(string line) => Output(line);

        /// <summary>A device setting (GEOLOCATOR_POSITION, NTP_SERVER, BATTERY_LEVEL, ANDROID_DEVICE_ID): an environment variable; null when unset.</summary>
        public static string Setting(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>The app's manifest (AndroidManifest.xml beside the app): its package and versionName.</summary>
        public static class Manifest
        {
            static readonly Lazy<XElement> root = new Lazy<XElement>(() =>
                XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);
            static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
            public static string Package => (string)root.Value.Attribute("package");
            public static string VersionName => (string)root.Value.Attribute(android + "versionName");
        }

        public static MainThread Main { get; private set; }
        public static Activity Activity { get; private set; }

        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly List<(PendingIntent operation, long interval)> alarms = new List<(PendingIntent, long)>();
        static readonly List<Timer> timers = new List<Timer>();
        static int startId;

        /// <summary>Starts the app as Android does: the application context, then the activity's OnCreate(null) and OnResume, on the main thread.</summary>
        public static void Start(Activity activity)
        {
            Stop();
            // The app's personal folder (under HOME here) exists before the app starts, as on Android.
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            Main = new MainThread();
            Android.App.Application.Context = new Android.App.Application();
            Activity = activity;
            Main.Send(() =>
            {
                activity.Create(null);
                activity.Resume();
            });
        }

        /// <summary>The app leaves the screen (OnPause) and its timers and alarms end.</summary>
        public static void Stop()
        {
            if (Main != null && Activity != null)
                Main.Send(() => Activity.Pause());
            lock (timers)
            {
                timers.ForEach(t => t.Dispose());
                timers.Clear();
            }
            lock (alarms)
                alarms.Clear();
            services.Clear();
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
            Main?.Quit();
            Main = null;
            Activity = null;
        }

        /// <summary>Delivers an intent to the activity (OnNewIntent), on the main thread.</summary>
        public static void NewIntent(Intent intent) => Main.Send(() => Activity.NewIntent(intent));

        public static void UserInteraction() => Main.Send(() => Activity.OnUserInteraction());

        internal static Java.Lang.Object SystemService(string name)
        {
            switch (name)
            {
                case Context.NfcService: return new Android.Nfc.NfcManager();
                case Context.AlarmService: return new AlarmManager();
                case Context.ActivityService: return new ActivityManager();
                case Context.TelephonyService: return new Android.Telephony.TelephonyManager();
                case Context.NotificationService: return new NotificationManager();
                case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
                case Context.VibratorService: return new Vibrator();
                default: return null;
            }
        }

        /// <summary>The one instance of the [Service] class the intent names.</summary>
        static Service ServiceFor(Intent intent)
        {
            var type = intent.Component;
            if (type == null || !typeof(Service).IsAssignableFrom(type) || type.GetCustomAttribute<ServiceAttribute>() == null)
                return null;
            lock (services)
            {
                if (!services.TryGetValue(type, out var service))
                    services[type] = service = (Service)Activator.CreateInstance(type);
                return service;
            }
        }

        /// <summary>As on Android 5.0 (the stand-in phone's version) and later, a service is bound only through an explicit intent.</summary>
        internal static bool BindService(Context context, Intent intent, IServiceConnection connection)
        {
            if (intent.Component == null)
                throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent.Action);
            var service = ServiceFor(intent);
            if (service == null)
                return false;
            var binder = service.OnBind(intent);
            Main.Post(() => connection.OnServiceConnected(new ComponentName(Manifest.Package, service.GetType().FullName), binder));
            return true;
        }

        internal static void StartService(Intent intent)
        {
            var service = ServiceFor(intent);
            if (service != null)
                Main.Post(() => service.OnStartCommand(intent, 0, Interlocked.Increment(ref startId)));
        }

        /// <summary>Keeps the alarm; its first time is always past here (the app asks for 0), so it fires at once, then every interval.</summary>
        internal static void SetRepeatingAlarm(long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            lock (alarms)
                alarms.Add((operation, intervalMillis));
            Keep(new Timer(_ => operation.Send(), null, Math.Max(0, triggerAtMillis - DateTimeOffset.Now.ToUnixTimeMilliseconds()), intervalMillis));
        }

        /// <summary>The pending intent a repeating alarm holds for the intent's service, as a NoCreate look-up finds it; else null.</summary>
        internal static PendingIntent PendingAlarm(Intent intent)
        {
            lock (alarms)
                return alarms.Select(a => a.operation).FirstOrDefault(p => p.Intent.Component == intent.Component && p.Intent.Action == intent.Action);
        }

        /// <summary>The phone's clock reaches the next time of every repeating alarm: each fires once now.</summary>
        public static void FireAlarms()
        {
            List<PendingIntent> due;
            lock (alarms)
                due = alarms.Select(a => a.operation).ToList();
            due.ForEach(a => a.Send());
        }

        /// <summary>Keeps a timer alive until the host stops.</summary>
        internal static void Keep(Timer timer)
        {
            lock (timers)
                timers.Add(timer);
        }

        /// <summary>The name of a raw resource, from the app's generated Resource.Raw class.</summary>
        internal static string RawResourceName(int id)
        {
            var raw = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(a.GetName().Name + ".Resource+Raw"))
                .FirstOrDefault(t => t != null);
            return raw?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => Equals(f.GetValue(null), id))?.Name ?? id.ToString();
        }
    }

    /// <summary>The app's main thread: one thread running what is posted to it, in order, with a SynchronizationContext that posts to it, as Android's main looper.</summary>
    public sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Host.Print("[crash] " + e);
                }
            }
        }

        public void Post(Action action)
        {
            if (!queue.IsAddingCompleted)
                queue.Add(action);
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void Send(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw error;
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Send(() => d(state));
        public override SynchronizationContext CreateCopy() => this;

        internal void Quit() => queue.CompleteAdding();
    }
}
