/*
 * Android IMethods implementation: ShowToast shows a short toast on the application context, and
 * Vibration runs the vibrator for the given milliseconds, defaulting to 500.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace DorneVel.Droid
{
    public class XMethods : IMethods
    {
        public void ShowToast(string toastString)
        {
            Toast.MakeText(Application.Context, toastString, ToastLength.Short).Show();
        }

        public void Vibration(int milliseconds = 500)
        {
            using (Vibrator vibrator = (Vibrator)Application.Context.GetSystemService(Context.VibratorService))
            {
                // HasVibrator exists only from Honeycomb, so earlier versions skip the check.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb && !vibrator.HasVibrator)
                {
                    System.Console.WriteLine("Android device does not have vibrator.");
                    return;
                }
                // Negative durations are clamped, for example -100 becomes 0.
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
}
