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
    /// La page des actes en cours (celle avec le bouton valider sur chaque acte qui sert à pointer directement 2 actes en fin )
    /// </summary>
    public partial class FormRealisation : ContentPage
    {

        private ViewModelActes _viewModel;
        private String _plecode;
        private int count;

        /// <summary>
        /// Constructeur du form
        /// </summary>
        /// <param name="viewmodel">Le viewmodel des actes</param>
        /// <param name="plecode">Le placode de la personne</param>
        public FormRealisation(ViewModelActes viewmodel, String plecode)
        {
            InitializeComponent();
            _viewModel = viewmodel;
            _viewModel.RempliActe();
            _plecode = plecode;
            try
            {
                ClassDataBD bd = new ClassDataBD();
                TelConfig config = bd.GetTelConfig();
                // When AffacteFin is set, the plan of this aide for this client now is looked up
                // and the act choices are filled. Any failure leaves the page with only the act
                // list.
                if (config.AffacteFin)
                {

                    _viewModel.RempliIDPlan(config.TempCodeAidant, _plecode, DateTime.Now);
                    _viewModel.rempliChoixActe();


                }
            }
            catch (Exception)
            {
            }
            
            BindingContext = _viewModel;

        }

        /// <summary>
        /// Methode qui appelle le view model quand il y a un changement de text dans le text box life search (donc texchange event handler)
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        private void txtChanged(object sender, EventArgs e)
        {
            try
            {
                // The act list is refiltered by codesearch on each change. Errors are ignored so
                // typing never ends the page.
                _viewModel.RempliActe(_viewModel.codesearch);
            }
            catch
            {


            }
        }

        #region nav

        /// <summary>
        /// Methode lancée par le clic du bouton "saisir quantité"
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        private void OnCustomersListviewItemTapped(Object sender, EventArgs e)
        {
            // The button's binding context is the act row it belongs to.
            ViewModelActes ent = ((Button)sender).BindingContext as ViewModelActes;
            // An act that needs a quantity opens FormSaiQte. SelectItem runs right away and does
            // not wait for the quantity to be entered.
            if (ent.ActSaiQte)
            {
                Navigation.PushModalAsync(new FormSaiQte(ent));
            }
            _viewModel.SelectItem(ent);
        }

        /// <summary>
        /// Methode lancée par le clic du bouton "supprimer un acte choisi" si l'ordo est ESAT ou CD (pour enlever les actes rajoutés pendant la prestation)
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        private void OnCustomersListviewItemTappedchoix(Object sender, EventArgs e)
        {
            ViewModelActes ent = ((Button)sender).BindingContext as ViewModelActes;
            _viewModel.SelectItemdel(ent);
        }


        /// <summary>
        /// Methode lancée par le RepeaterListView quand un child (donc liste d'action) ajouté
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        private void RepeaterChild_OnChildAdded(object sender, ElementEventArgs e)
        {
            var viewCell = sender as ViewCell;
             // Every added cell is forced to 300 units high.
             viewCell.View.MinimumHeightRequest = 300;
        
             viewCell.View.HeightRequest = 300;
        }
        #endregion
        #region stuff
        /// <summary>
        /// Methode lancée par le bouton "Motif d'urgence"
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="args">Les arguments de l'envoyeur</param>
        public void OnBturgenceClicked(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Methode lancée par le bouon valider qui pointe la fin de prestation et renvoie vers le home 
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="args">Les arguments de l'envoyeur</param>
        public async void Onclickvalide(object sender, EventArgs args)
        {
            // The confirmation and the home page are queued on the main thread first. The task
            // below still reads _viewModel after this page has been replaced.
            Device.BeginInvokeOnMainThread(() =>
            {


                ClassDataBD bd = new ClassDataBD();
                TelConfig tc = bd.GetTelConfig();
                TELPLAIDANT aidant = bd.getAidantByPlacode(tc.TempCodeAidant);
                TELPLAIDE client = bd.cherchePlaide(_plecode);
                string nomaide = "";
                try
                {
                    nomaide = client.PLENomPrenom;
                }
                catch
                {
                    nomaide = _plecode;
                }
                DisplayAlert("Info", "Fin de prestation enregistrée à " + _viewModel.Dateheure.ToShortTimeString() + " pour " + aidant.PLANomPrenom + " chez " + nomaide, "OK");
                ViewModelHome vm = new ViewModelHome();
                Xamarin.Forms.Application.Current.MainPage = new FormHome(vm);
            });


            await Task.Run(async () =>
            {
                ClassDataBD bd = new ClassDataBD();
                TelConfig tc = bd.GetTelConfig();




                double lat, lon;
                // LocalisationGPS at 0 stores 0,0. A failed fix or the 10 000 ms timeout stores
                // 999,999, which is outside the ±90 latitude range and so cannot be a real
                // position.
                if (tc.LocalisationGPS != 0)
                {
                    try
                    {
                        var locator = CrossGeolocator.Current;
                        // Desired accuracy is in metres.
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

                string listedesactes = "";
                try
                {
                    // Each act code is end-trimmed and followed by '#'. An act with a quantity
                    // gets the quantity appended right after its code. For example, "AB " and "CD"
                    // with quantity "2" give "AB#CD2#". An act whose quantity was left empty goes
                    // out as its code alone.
                    foreach (ViewModelActes acte in _viewModel.ViewActe)
                    {
                        if (acte.ActSaiQte == false)
                        {
                            listedesactes = listedesactes + acte.ActeCode.TrimEnd() + "#";
                        }
                        else
                        {
                            listedesactes = listedesactes + acte.ActeCode.TrimEnd() + acte.NbSaiQte?.TrimEnd() + "#";
                        }
                    }

                }
                catch
                {

                }

                // "F" records the end of the visit at Dateheure. The record is stored before the
                // send is tried.
                bd.insertPTG(tc.TempCodeAidant.Trim(), _viewModel.PleCode.Trim(), "F", _viewModel.Dateheure, listedesactes, false, lat, lon);
                try
                {
                    DorneVel.Droid.Class1Myservice bkg = new Droid.Class1Myservice();
                    // A failed send is ignored. The record stays stored locally.
                    bkg.doselectrefresh("SENPOINTAGE");
                }
                catch (Exception)
                {
                }
            });
        }
        #endregion
    }
}
