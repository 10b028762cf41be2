/*
 * Shows the list of recall reasons filled by the view model. Tapping one asks for confirmation,
 * stores an outgoing recall message for the current aidant, tries to send pending messages, and
 * returns to the home page.
 */
using DorneVel.Droid;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// La fameuse page rappelez moi
    /// </summary>
    public partial class FormRappelezMoi : ContentPage
    {
        private ViewModelRappel _viewmodel;


        /// <summary>
        /// Le constructeur
        /// </summary>
        /// <param name="viewM">Le viewmodel de la page</param>
        public FormRappelezMoi(ViewModelRappel viewM)
        {
            InitializeComponent();
            _viewmodel = viewM;
            _viewmodel.rempliListeRappel();
            BindingContext = _viewmodel;
        }

        /// <summary>
        /// Methode lançée par le toucher d'un item de liste
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        public async void itemTapped(object sender, ItemTappedEventArgs e)
        {
            // Cancelling leaves the page as it is and stores nothing.
            if (await DisplayAlert("Confirmer", "Voulez-vous envoyer une demande de rappel pour \"" +
                    (e.Item as TELMotifRappel).SujetDesc+"\"  à la structure?", "Oui", "Annuler"))
            {
                ClassDataBD cd = new ClassDataBD();
                TelConfig config = cd.GetTelConfig();
                // The message is stored through insertmessage before any send is tried, and the
                // tapped reason's ID goes with it.
                cd.insertmessage(DateTime.Now, "E", "Rappelez moi ! Motif : " + (e.Item as TELMotifRappel).SujetDesc, true, (e.Item as TELMotifRappel).ID, false, null,true, config.TempCodeAidant);
                // This confirmation appears before the send below is tried, and a send failure is
                // swallowed silently.
                await DisplayAlert("Information", "Demande de rappel envoyée le " + DateTime.Now.ToShortDateString() + " à " + DateTime.Now.ToShortTimeString(), "OK");
               
                try
                {
                    DorneVel.Droid.Class1Myservice bkg = new DorneVel.Droid.Class1Myservice();
                    bkg.doselectrefresh("SENDMESS");
                }
                catch (Exception)
                {
                }
               
                // The home page replaces MainPage whatever the send result.
                ViewModelHome vmp = new ViewModelHome();
                Xamarin.Forms.Application.Current.MainPage = new FormHome(vmp);
            }

        }


    }
}
