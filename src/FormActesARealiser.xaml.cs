/*
 * Lists the care acts planned for one person. The constructor takes TempCodeAidant from the phone
 * config, the given plecode and the current time, loads the plan id and then the acts. Errors in
 * either step are swallowed, so the page always opens. Back and OK both replace the main page with
 * a new home page.
 */
using System;
using Plugin.Geolocator;

using Xamarin.Forms;

namespace DorneVel
{
    public partial class FormActesARealiser : ContentPage

    {

        private ViewModelActesARealiser _viewmodel;

        public FormActesARealiser(ViewModelActesARealiser vm, string plecode)
        {

            InitializeComponent();
           
            _viewmodel = vm;
            ClassDataBD myBDD = new ClassDataBD();
            TelConfig telconfig = myBDD.GetTelConfig();

            try { 
                    _viewmodel.RempliIDPlan(telconfig.TempCodeAidant, plecode, DateTime.Now);
            }
            catch
            {

            }

            try { 

                _viewmodel.RempliActes();
            }
            catch
            {

            }

            this.BindingContext = _viewmodel;
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModelHome vm = new ViewModelHome();
            Application.Current.MainPage = new FormHome(vm);
            return true;
        }

        public void Btn_OK_Clicked(object sender, EventArgs e)
        {
            ViewModelHome vm = new ViewModelHome();
            Application.Current.MainPage = new FormHome(vm);
        }

        /// <summary>
        /// The tapped list item is itself a ViewModelActesARealiser, and its Observations are shown
        /// in an alert.
        /// </summary>
        public void itemtapped(object sender, ItemTappedEventArgs e)
        {
            DisplayAlert("Observations", ((ViewModelActesARealiser)e.Item).Observations, "OK");
        }
    }
}
