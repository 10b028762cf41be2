/*
 * Reads one GPS fix when the button is clicked and shows an alert if none can be obtained; the
 * latitude and longitude stay in locals.
 */
using Plugin.Geolocator;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    public partial class FORMLOCA : ContentPage
    {
        public FORMLOCA()
        {
            InitializeComponent();
        }

        async void btn_click(object sender, EventArgs e)
        {


            try
            {

                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;

                // Any exception from this request, such as a timeout or a refused permission, goes
                // to the catch and its alert.
                var position = await locator.GetPositionAsync(50000, null, false);

                var latitude  = position.Latitude;
                var longitude = position.Longitude;

            }
            catch
            {
                await DisplayAlert("Alerte", "Impossible de récuperer les données GPS", "OK");
            }
        }
    }
}
