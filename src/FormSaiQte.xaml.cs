using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// la page de la saisie de quantité
    /// </summary>
    public partial class FormSaiQte : ContentPage
    {
        private ViewModelActes _viewmodel;
        private Entry _entre;

        /// <summary>
        /// Le constructeur
        /// </summary>
        /// <param name="vma">Le viewmodel de la liste d'acte pour la configuration des liaisons model/vue</param>
        public FormSaiQte(ViewModelActes vma)
        {
            InitializeComponent();
            _viewmodel = vma;

        }

        /// <summary>
        /// Le bouton qui lance le BackButtonPressed
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        private void BTN_Valider_Click(Object sender, EventArgs e)
        {
            // The quantity is stored as the raw entry text. It is never checked as a number, so an
            // empty entry is stored as it is.
            entre = this.FindByName<Entry>("entry");
            _viewmodel.NbSaiQte = entre.Text;

            // The page closes the same way the hardware back button would close it.
            OnBackButtonPressed();
        }
        /// <summary>
        /// L'accesseur du textbox de saisie
        /// </summary>
        public Entry entre { get; set; }
    }
}
