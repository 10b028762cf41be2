using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// La page des numeros de la structure
    /// </summary>
    public partial class FormStructure : ContentPage
    {
        private ViewModelUrgence _viewmodel;

        /// <summary>
        /// Le constructeur
        /// </summary>
        /// <param name="vm">Le viewmodel de la page</param>
        public FormStructure(ViewModelUrgence vm)
        {
            InitializeComponent();
            _viewmodel = vm;
            _viewmodel.RempliStructure();
            BindingContext = _viewmodel;

        }


        /// <summary>
        /// La methode qui gère l'appel au numéro
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        private async void BTN_Num_Click(object sender, EventArgs e)
        {
            // The number to call is the button's own text.
            string num = ((Button)sender).Text;

            try
            {
                // An empty number shows an alert and nothing is dialed.
                if (num == "")
                {
                    await DisplayAlert("Alerte", "Pas de numéro enregistré", "OK");
                    return;
                }
                else if (await DisplayAlert("", "Confirmer l'appel", "Oui", "Annuler"))
                {
                    // The call goes through the platform IPhoneCall service, only after the user
                    // confirms.
                    DependencyService.Get<IPhoneCall>().MakeQuickCall(num);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
    }
}
