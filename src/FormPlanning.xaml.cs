using DorneVel.Droid;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Platform.Device;

namespace DorneVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// La page planning
    /// </summary>
    public partial class FormPlanning : ContentPage
    {
        private ViewModelPlanning _viewmodel;
        private DateTime _date;
        private String _placode;
        private ListView LV;
        private Android.Widget.TextView _dateDisplay;

        /// <summary>
        /// Constructeur du planning
        /// </summary>
        /// <param name="vm">Le view model planning</param>
        /// <param name="placode">Le code de l'aidant</param>
        public FormPlanning(ViewModelPlanning vm, string placode)
        {

            InitializeComponent();
            _viewmodel = vm;
            // A view model whose Date was never set still holds the default date, so the planning
            // opens on today.
            if (_viewmodel.Date == DateTime.MinValue)
            {
                _viewmodel.Date = DateTime.Now.Date;
            }
            _viewmodel.Placode = placode;
            // The planning is filled for the chosen date and this aide before the page is bound to
            // it.
            _viewmodel.RempliPlanning(_viewmodel.Date, placode);
            BindingContext = _viewmodel;

        }
        /// <summary>
        /// Methode lançée au toucher d'un item de liste
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        /// <returns> Rien </returns>
        public async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {

            try
            {
                LV = this.FindByName<ListView>("listview");
                // Clearing the selection removes the highlight from the tapped row.
                LV.SelectedItem = null;
                // The second space-separated word of Duree must be an integer. For example, "x 45"
                // gives 45. Any other shape throws, and the catch below ends the tap without
                // opening the details.
                int calculerdureeint = Convert.ToInt32((e.Item as ViewModelPlanning).Duree.Split(' ')[1]);
                string nomprenom = (e.Item as ViewModelPlanning).NomPrenomAide;
                string horaire = (e.Item as ViewModelPlanning).HDeb;
                DateTime ladate = (e.Item as ViewModelPlanning).DateDeb;
                int idplan = (e.Item as ViewModelPlanning).IDPLAN;
                ClassDataBD bd = new ClassDataBD();
                (e.Item as ViewModelPlanning).BckColor = Color.Transparent;
                bd.updatePlan(idplan);
                ViewModelInfoPlanning vm = new ViewModelInfoPlanning();

                await Navigation.PushModalAsync(new FormInfoPlanning(vm, nomprenom, horaire, calculerdureeint, ladate));

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Button retour arrière
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        /// <returns> Rien </returns>
        public void BTN_Back(object sender, EventArgs e)
        {
            ClassDataBD bd = new ClassDataBD();
            // The day moves first, then the planning is reloaded for the new date. The reload uses
            // TempCodeAidant from the stored config, not the placode given to the constructor.
            _viewmodel.Date = _viewmodel.Date.AddDays(-1);
            TelConfig config = bd.GetTelConfig();
            _viewmodel.RempliPlanning(_viewmodel.Date, config.TempCodeAidant);
        }

        /// <summary>
        /// Button avant
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        /// <returns> Rien </returns>
        public void BTN_Next(object sender, EventArgs e)
        {
            ClassDataBD bd = new ClassDataBD();
            _viewmodel.Date = _viewmodel.Date.AddDays(1);
            TelConfig config = bd.GetTelConfig();
            _viewmodel.RempliPlanning(_viewmodel.Date, config.TempCodeAidant);
        }

        /// <summary>
        /// Button planning
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        /// <returns> Rien </returns>
        public async void BTN_Date_Click(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushModalAsync(new FormCalendrier(_viewmodel));


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Gestion du bouton retour arrière du telephone
        /// </summary>
        /// <returns> le bool du back button </returns>
        protected override bool OnBackButtonPressed()
        {
            // When the planning is the root page, back replaces it with the home page. Otherwise
            // the default back handling runs. Returning true in both cases tells Android the press
            // was handled.
            if (Xamarin.Forms.Application.Current.MainPage == this)
            {
                ViewModelHome vm = new ViewModelHome();
                Xamarin.Forms.Application.Current.MainPage = new FormHome(vm);
            }
            else
            {
                base.OnBackButtonPressed();
            }
            return true;
        }

    }
}
