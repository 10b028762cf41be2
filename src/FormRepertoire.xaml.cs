using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// LA page du repertoire
    /// </summary>
    public partial class FormRepertoire : ContentPage
    {
        private ViewModelUrgence _viewModel;

        /// <summary>
        /// Le constructeur
        /// </summary>
        /// <param name="vm">Le view model du repertoire</param>
        public FormRepertoire(ViewModelUrgence vm)
        {
            InitializeComponent();
            _viewModel = vm;
            BindingContext = _viewModel;
            // If filling or sorting fails, an error is shown and the search still works.
            try
            {
                vm.RempliClients();
                vm.triContact();

            }
            catch
            {
                DisplayAlert("Erreur", "Erreur de récupération du répertoire", "OK");
            }
        }

        /// <summary>
        /// Le numero de la structure
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        public void OnItemTapped(Object sender, ItemTappedEventArgs e)
        {
            // The list items are TELCONTACT rows.
            TELCONTACT contact = (TELCONTACT)e.Item;
            Navigation.PushModalAsync(new FormContact(contact));
        }

        /// <summary>
        /// L'auto-update
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        public void txtChanged(object sender, EventArgs e)
        {
            // The list is refilled from the search text on each change. It is then sorted again,
            // since the refill replaces it.
            _viewModel.RempliClientRecherche(_viewModel.LaRecherche);
            _viewModel.triContact();
        }
        /// <summary>
        /// Ouvir le composeur
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        public void BTN_Composer(object sender, EventArgs e)
        {
            // A "tel:" URI with no number opens the dialer empty.
            Device.OpenUri(new Uri("tel:"));
        }

        /// <summary>
        /// Gestion du bouton "tout les contacts"
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        public void BTN_TousLesContacts_Click(object sender, EventArgs e)
        {
            // Clearing the search text first keeps the search box in line with the full list.
            _viewModel.LaRecherche = "";
            _viewModel.RempliClients();
            _viewModel.triContact();
            
        }
    }
}
