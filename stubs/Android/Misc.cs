// Stand-in for the smaller Android namespaces the app uses: OS, Media, Net, Nfc, Preferences, Provider, Runtime, Telephony, Views, Widget.
using System;
using Android.App;
using Android.Content;
using Stubs;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { Honeycomb = 11, Kitkat = 19, Lollipop = 21 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This always reports Lollipop in this stub. Android gives the API level of the device
            /// it runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Lollipop;
        }
    }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder { }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// This is always true here, even where Android would report a device with no vibrator.
        /// </summary>
        public bool HasVibrator => true;
        public void Vibrate(long milliseconds) => Host.Print("[vibrate] " + milliseconds + " ms");
    }
}

namespace Android.Media
{
    /// <summary>Plays a raw resource of the app: the name is found in the app's Resource.Raw and printed.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        readonly string name;
        MediaPlayer(string name) { this.name = name; }

        public static MediaPlayer Create(Context context, int resourceId) => new MediaPlayer(Host.RawResourceName(resourceId));

        /// <summary>Raised on the main looper once the sound has played.</summary>
        public event EventHandler Completion;

        public void Start()
        {
            Host.Print("[sound] " + name);
            Host.Main?.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>Frees the player; there is no native player to free here.</summary>
        public void Release() { }
    }
}

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object { }

    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Nfc
{
    /// <summary>The phone's NFC reader; tags reach the activity through the host (the text phone's scan).</summary>
    public class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists) { }
        public void DisableForegroundDispatch(Activity activity) { }
    }

    public class NfcManager : Java.Lang.Object
    {
        public NfcAdapter DefaultAdapter { get; } = new NfcAdapter();
    }
}

namespace Android.Preferences
{
    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
    }

    public static class PreferenceManager
    {
        class Preferences : ISharedPreferences
        {
            /// <summary>
            /// Nothing is ever stored, so every key gives defValue. Android returns the saved value
            /// when the key exists.
            /// </summary>
            public bool GetBoolean(string key, bool defValue) => defValue;
        }

        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new Preferences();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Global
        {
            public const string AirplaneModeOn = "airplane_mode_on";
            /// <summary>
            /// This always gives 0, so airplane mode always reads as off. Android returns the
            /// setting's real value.
            /// </summary>
            public static int GetInt(ContentResolver resolver, string name) => 0;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public const string ExtraState = "state";
        public const string ExtraIncomingNumber = "incoming_number";
        public static readonly string ExtraStateRinging = "RINGING";
        public static readonly string ExtraStateOffhook = "OFFHOOK";
        public static readonly string ExtraStateIdle = "IDLE";

        /// <summary>The phone's id: the setting ANDROID_DEVICE_ID, else the emulator's.</summary>
        public string DeviceId => Host.Setting("ANDROID_DEVICE_ID") ?? "000000000000000";
    }
}

namespace Android.Views
{
    [Flags]
    public enum SystemUiFlags { Fullscreen = 4, Immersive = 2048 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0 }

    public class View : Java.Lang.Object
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View();
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Host.Print("[toast] " + text);
    }

    public class TextView : Java.Lang.Object { }
}
