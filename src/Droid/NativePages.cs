/*
 * Android INativePages implementation, registered with DependencyService by the assembly
 * attribute; StartAc opens another installed app by package name.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DorneVel;
using DorneVel.Droid;
using DorneVel.Services;

[assembly: Xamarin.Forms.Dependency(typeof(DorneVel.Droid.NativePages))]
namespace DorneVel.Droid
{
    public class NativePages : INativePages
    {
        public NativePages()
        {
        }

        public void StartAc()
        {
            // Null when that package is not installed or has no launcher activity.
            Intent LaunchIntent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage("com.microsoft.windowsintune.companyportal");
            Xamarin.Forms.Forms.Context.StartActivity(LaunchIntent);
        }

        public void StartActivityInAndroid()
        {
        }
    }
}
