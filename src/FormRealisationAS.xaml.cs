/*
 * Records the end of a service for the client given by plecode. When AffacteFin is set, the
 * constructor also loads the plan ID and the act choices for today. Onclickvalide disables the
 * buttons, then sends the page home on the main thread. The punch is saved in the background: "F",
 * the view model's Dateheure, the act codes joined with '#' (plus "P" for a partial end), and GPS
 * values. After that a send is tried at once.
 */
using DorneVel.Droid;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// La page des actes en cours (celle SANS le bouton valider sur chaque acte qui sert à pointer directement 2 actes en fin )
    /// </summary>
    public partial class FormRealisationAS : ContentPage
    {

        private ViewModelActes _viewModel;
        private String _plecode;


        /// <summary>
        /// Le constructeur appelle le viewmodel qui remplit la liste d'actes
        /// </summary>
        /// <param name="viewmodel">Le viewmodel consernant les actes</param>
        /// <param name="plecode">le placode clinet</param>
        public FormRealisationAS(ViewModelActes viewmodel, String plecode)
        {
            InitializeComponent();
            _viewModel = viewmodel;
            _viewModel.RempliActe();
            _viewModel.enabled = true;
            _plecode = plecode;
            // Plan and act choices load only when AffacteFin is set. Any failure is ignored, which
            // leaves the plain act list bound.
            try
            {
                ClassDataBD bd = new ClassDataBD();
                TelConfig config = bd.GetTelConfig();
                if (config.AffacteFin)
                {

                    _viewModel.RempliIDPlan(config.TempCodeAidant, _plecode, DateTime.Now);
                    _viewModel.rempliChoixActe();


                }
            }
            catch
            {
            }
            
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Le bouton point de fin (valider)
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="args">Les arguments de l'envoyeur</param>
        public async void Onclickvalide(object sender, EventArgs args)
        {
            ((Button)sender).IsEnabled = false;
            // The buttons are turned off before any work starts, along with the tapped button
            // above, so repeated taps during the save are blocked.
            _viewModel.desactiveBTNs();
            ClassDataBD bd = new ClassDataBD();
            TelConfig tc = bd.GetTelConfig();
            TELPLAIDANT aidant = bd.getAidantByPlacode(tc.TempCodeAidant);
            TELPLAIDE client = bd.cherchePlaide(_plecode);
            // When the client lookup fails, the alert shows the plecode in place of a name.
            string nomaide="";
            try
            {
               nomaide= client.PLENomPrenom;
            }
            catch
            {
                nomaide= _plecode;
            }
            // The alert and the switch to the home page are posted to the main thread, so the page
            // can leave before the punch below is saved.
            Device.BeginInvokeOnMainThread(() =>
            {
               
                DisplayAlert("Info", "Fin de prestation enregistrée à " + _viewModel.Dateheure.ToShortTimeString() + " pour " + aidant.PLANomPrenom + " chez "+ nomaide, "OK");
                ViewModelHome vm = new ViewModelHome();
                Xamarin.Forms.Application.Current.MainPage = new FormHome(vm);
            });
            await Task.Run(async () =>
            {
                string listedesactes = "";
                try
                {
                    // Each code is end-trimmed and followed by '#', so "AB " and "CD" give
                    // "AB#CD#". No quantity is added on this page.
                    foreach (ViewModelActes acte in _viewModel.ViewActe)
                    {
                        listedesactes = listedesactes + acte.ActeCode.TrimEnd() + "#";
                    }

                }
                catch
                {

                }

                // One handler serves both buttons, told apart by label. A "Partiel" tap gives, for
                // example, "AB#CD#P".
                if ((((Button)sender).Text) == "Partiel")
                {
                    listedesactes = listedesactes + "P";
                }

                double lat, lon;
                // With GPS on, the position is tried for up to 10000 ms at a desired accuracy of
                // 50. A failure stores 999 for both values, and GPS off stores 0.
                if (tc.LocalisationGPS != 0)
                {
                    try
                    {
                        var locator = CrossGeolocator.Current;
                        locator.DesiredAccuracy = 50;

                        var position = await locator.GetPositionAsync(10000);
                        
                        lat = position.Latitude;
                        lon = position.Longitude;
                    }
                    catch
                    {
                        lat = 999;
                        lon = 999;
                    }
                }
                else
                {
                    lat = 0;
                    lon = 0;
                }
                // The punch takes the view model's Dateheure, not the time of the tap.
                bd.insertPTG(tc.TempCodeAidant.Trim(), _viewModel.PleCode.Trim(), "F", _viewModel.Dateheure, listedesactes, false, lat, lon);
                

                try
                {
                    // The send is tried right after the save, and any failure is ignored.
                    DorneVel.Droid.Class1Myservice bkg = new Droid.Class1Myservice();
                    bkg.doselectrefresh("SENPOINTAGE");
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
