/*
 * Hosts the Xamarin.Forms app in a launcher and home-screen activity. The activity keeps the
 * window full-screen, passes NFC tags to the NFC forms plugin and starts a bound service from a
 * repeating alarm. OnCreate builds one service intent, binds it through LorralioServiceConnection,
 * which writes the binder and isBound back onto the activity, and then schedules the alarm in
 * ScheduleUpdates. OnResume turns NFC foreground dispatch on, OnPause turns it off, and
 * OnNewIntent hands each delivered tag intent to the plugin. OnCreate, OnResume, OnPause and every
 * user interaction reapply the immersive flags through OnUserInteraction.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;



using DorneVel.Droid;
using DorneVel.Services;


using Plugin.Geolocator;
using Xamarin.Forms;
using Yort.Ntp;
using System.Collections;


namespace DorneVel.Droid
{
    /// <summary>
    /// Because ScreenSize and Orientation are handled here, rotating the device does not recreate
    /// the activity, so OnCreate, the binding and the alarm check do not run again. The Home
    /// category lets the activity be picked as the home screen.
    /// </summary>
    [Activity(Label = "DorneVel", MainLauncher = true, Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    [IntentFilter(new[] { Android.Content.Intent.ActionMain }, Categories = new[] { Android.Content.Intent.CategoryHome, Android.Content.Intent.CategoryDefault, Intent.CategoryLauncher })]

    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {


        // Null on devices without NFC, which is why OnResume and OnPause check it before use.
        public NfcAdapter NFCdevice;
        public Poz1.NFCForms.Droid.NfcForms nfcForms;

        // Set only by OnServiceConnected, and only when the returned binder is a
        // DemoServiceBinder.
        DemoServiceBinder binder;

        // Becomes true after a successful connection and false once the service disconnects.
        public bool isBound { get; private set; }
        LorralioServiceConnection lorralioserviceConnection;
        LorralioReceiver lorralioReceiver;
        Intent LorralioServiceIntent;

        bool IsAlarmSet()
        {
            // NoCreate returns null unless a matching service PendingIntent, the one the alarm was
            // given, already exists, so this only looks up and never creates.
            return PendingIntent.GetService(this, 0, LorralioServiceIntent, PendingIntentFlags.NoCreate) != null;
        }

        // Blocage barre de notification
        public void blockbar()
        {


            Android.Views.View decorView = Window.DecorView;

            // The Immersive flag exists only from KitKat (API 19), so older versions keep their
            // current bars.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                // The new flags are ORed into the current value, so bits that are already set stay
                // set.
                int uiOptions = (int)decorView.SystemUiVisibility;

                uiOptions |= (int)SystemUiFlags.Fullscreen;

                uiOptions |= (int)SystemUiFlags.Immersive;
                // The combined int is cast back because the binding types this property as
                // StatusBarVisibility.
                decorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
            }

        }

        // Android calls this for each key, touch or trackball event. The flags are applied before
        // and after the base call so that the full-screen state is restored if the system showed
        // the bars.
        public override void OnUserInteraction()
        {
            blockbar();
            base.OnUserInteraction();
            blockbar();
        }
        // Close barre de notification 

        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);

            // Forms.Init must come before the DependencyService calls and LoadApplication below,
            // because they rely on Forms being set up.
            Forms.Init(this, bundle);
            XamForms.Controls.Droid.Calendar.Init();


            // The same intent is used to bind, to look up the alarm and to build the repeating
            // PendingIntent, so those steps all refer to the same service. It names the service's
            // class, as Android 5.0 and later bind a service only through an explicit intent.
            LorralioServiceIntent = new Intent(this, typeof(Class1Myservice));

            lorralioserviceConnection = new LorralioServiceConnection(this);

            // On devices without NFC, DefaultAdapter is null, and NFCdevice stays null.
            NfcManager manager = (NfcManager)Android.App.Application.Context.GetSystemService(Context.NfcService);

            NFCdevice = manager.DefaultAdapter;
            // Get returns the global instance by default, so nfcForms is the same object that
            // shared code resolves through INfcForms.
            DependencyService.Register<Poz1.NFCForms.Abstract.INfcForms, Poz1.NFCForms.Droid.NfcForms>();
            nfcForms = DependencyService.Get<Poz1.NFCForms.Abstract.INfcForms>() as Poz1.NFCForms.Droid.NfcForms;

            // AutoCreate starts the service if it is not running. The connection callback arrives
            // later on the main thread, so binder and isBound are still unset while OnCreate
            // continues.
            BindService(LorralioServiceIntent, lorralioserviceConnection, Bind.AutoCreate);

            // bind service 

            ScheduleUpdates();

            blockbar();

            // The window flags are applied before the Forms application and its pages load.
            LoadApplication(new App());

            // Called once more so the flags hold after the Forms pages are in place.
            OnUserInteraction();

        }






        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);


        }

        protected override void OnResume()
        {
            base.OnResume();

            if ((NFCdevice != null))
            {
                // SingleTop makes a tag intent reach this running instance through OnNewIntent
                // instead of starting a new activity.
                var intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
                // A tag matches if it supports every technology in one inner array, so both Ndef
                // tags and MifareClassic tags are dispatched here. Android requires dispatch to be
                // enabled while the activity is resumed.
                NFCdevice.EnableForegroundDispatch(this, PendingIntent.GetActivity(this, 0, intent, 0), new[] { new IntentFilter(NfcAdapter.ActionTechDiscovered) }, new[] { new[] { "android.nfc.tech.Ndef" }, new[] { "android.nfc.tech.MifareClassic" } });
            }

            OnUserInteraction();
        }

        protected override void OnPause()
        {
            //Doit etre appele pour detruire dispatcher system  
            base.OnPause();
            if (NFCdevice != null)
            {
                // Turns off the dispatch that OnResume enabled, before the activity leaves the
                // foreground.
                NFCdevice.DisableForegroundDispatch(this);
            }

            OnUserInteraction();
        }

        protected override void OnNewIntent(Intent intent)
        {
            // Ici on test le if new intent if obligatoire sinon kill app

            try
            {
                base.OnNewIntent(intent);
                // Any exception from the base call or from the plugin is caught and dropped, so a
                // tag that fails gives no result and shows no error.
                nfcForms.OnNewIntent(this, intent);
            }
            catch (System.Exception)
            {

            }

        }



        // Matches phone-state broadcasts. OnReceive compares the state extra with the
        // TelephonyManager constants, and only the ringing branch reads another extra, the
        // caller's number.
        [IntentFilter(new[] { "android.intent.action.PHONE_STATE" })]

        private class LorralioReceiver : BroadcastReceiver
        {

            public override void OnReceive(Context context, Intent intent)
            {

                // Broadcasts without extras carry no state and are ignored.
                if (intent.Extras != null)
                {
                    var state = intent.GetStringExtra(TelephonyManager.ExtraState);


                    // On detecte un appel
                    if (state == TelephonyManager.ExtraStateRinging)
                    {
                        var phonenumber = intent.GetStringExtra(TelephonyManager.ExtraIncomingNumber);
                        // When no number is supplied, an empty string stands in for it.
                        if (string.IsNullOrEmpty(phonenumber))
                        {
                            string incoming_number = string.Empty;
                        }
                        else
                        {
                            string incoming_number = phonenumber;
                        }
                    }
                    else if (state == TelephonyManager.ExtraStateOffhook)
                    {

                    }

                    // On a coupé 
                    else if (state == TelephonyManager.ExtraStateIdle)
                    {

                    }







                }
            }

            
            public Boolean isAppForeground(Context mContext)
            {
                // GetRunningTasks(1) asks for at most the topmost task.
                IList<Android.App.ActivityManager.RunningTaskInfo> tasks = ((ActivityManager)mContext
                        .GetSystemService(Context.ActivityService)).GetRunningTasks(1);
                // Returns false only when a top task exists and belongs to another package. A null
                // list counts as foreground.
                if (tasks != null && !tasks[0].TopActivity.PackageName.Equals(mContext.PackageName))
                {
                    return false;
                }

                return true;
            }
        }


        public interface IMethods
        {
            void ShowToast(string toastString);
            void Vibration(int milliseconds);
        }

        public class XMethods : IMethods
        {
            public void ShowToast(string toastString)
            {
                // Vibrates for 500 ms first, then shows the toast on the application context.
                Vibration(500);
                Toast.MakeText(Android.App.Application.Context, toastString, ToastLength.Short).Show();
            }
            public void Vibration(int milliseconds = 500)
            {
                // The using block disposes the managed wrapper for the vibrator service after each
                // call.
                using (Vibrator vibrator = (Vibrator)Android.App.Application.Context.GetSystemService(Context.VibratorService))
                {
                    // HasVibrator exists only from Honeycomb, so earlier versions skip the check
                    // and try to vibrate.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb && !vibrator.HasVibrator)
                    {
                        System.Console.WriteLine("Android device does not have vibrator.");
                        return;
                    }
                    // Negative durations are clamped, for example -200 becomes 0.
                    if (milliseconds < 0)
                    {
                        milliseconds = 0;
                    }

                    try
                    {


                        vibrator.Vibrate(milliseconds);
                    }
                    catch (Java.Lang.Exception)
                    {
                        // probably device does not have a vibrator
                    }
                }
            }
        }

        // Keeps a reference to the activity so the binding callbacks can write binder and isBound
        // back onto it.
        private class LorralioServiceConnection : Java.Lang.Object, IServiceConnection
        {
            MainActivity activity;

            public LorralioServiceConnection(MainActivity activity)
            {
                this.activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // The as-cast gives null for any binder that is not a DemoServiceBinder. In that
                // case binder and isBound stay unchanged.
                var demoServiceBinder = service as DemoServiceBinder;
                if (demoServiceBinder != null)
                {
                    this.activity.binder = demoServiceBinder;
                    this.activity.isBound = true;
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Android calls this when the service connection is lost. The binder field keeps
                // its last value.
                this.activity.isBound = false;
            }
        }











        // Schedules the service only when IsAlarmSet finds no existing alarm. The repeat interval
        // is DelaiSynchro minutes from TelConfig, or 600000 ms (10 minutes) when there is no
        // config or the value is empty. The alarm uses wall-clock RTC time and a trigger time of
        // 0, which lies in the past, so the first run fires as soon as the alarm is set.
        private void ScheduleUpdates()
        {


            if (IsAlarmSet() == false)
            {
                AlarmManager alarmmanager;

                alarmmanager = (AlarmManager)GetSystemService(Context.AlarmService);

                // CancelCurrent cancels any matching PendingIntent and creates a new one for this
                // alarm.
                PendingIntent pending = PendingIntent.GetService(this, 0, LorralioServiceIntent, PendingIntentFlags.CancelCurrent);

                ClassDataBD dbtelAccess = new ClassDataBD();
                // A null result means no stored configuration, and the 10-minute default is used.
                TelConfig telconfiguration = dbtelAccess.GetTelConfig();



                if (telconfiguration != null)
                {
                    // Any non-empty value must parse as a whole number of minutes, otherwise
                    // int.Parse throws a FormatException.
                    if (telconfiguration.DelaiSynchro.ToString() != "")
                    {
                        // lecture champ synchro en base
                        TimeSpan ts = new TimeSpan(0, int.Parse(telconfiguration.DelaiSynchro.ToString()), 0);

                        // Example: DelaiSynchro 15 gives TimeSpan 0:15:00, TotalMilliseconds
                        // 900000, then the string "900000", parsed back to 900000 ms.
                        alarmmanager.SetRepeating(AlarmType.Rtc, 0, int.Parse(ts.TotalMilliseconds.ToString()), pending);
                    }
                    else
                    {
                        // 10 minutes
                        alarmmanager.SetRepeating(AlarmType.Rtc, 0, 600000, pending);
                    }
                }
                else
                {
                    // 10 minutes
                    alarmmanager.SetRepeating(AlarmType.Rtc, 0, 600000, pending);
                }
            }
            else
            {
                // The existing alarm is left in place, so a changed DelaiSynchro takes effect only
                // after that alarm is gone.
                Console.WriteLine("alarm already set");
            }
        }




    }
}
