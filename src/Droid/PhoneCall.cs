using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(DorneVel.Services.PhoneCall))]
namespace DorneVel.Services
{
    /// <summary>
    /// Calls the number at once through the phone's dialer.
    /// </summary>
    public class PhoneCall : IPhoneCall
    {
        public void MakeQuickCall(string PhoneNumber)
        {
            Intent intent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + PhoneNumber));
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
