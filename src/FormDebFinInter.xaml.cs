/*
 * Shows the helper's name and a clock for starting or ending an intervention. A
 * System.Timers.Timer rewrites the view model's Heure every second. The start and end buttons open
 * the NFC page with "D" or "F". They do so only when the config's NFCouQR is "N"; any other value
 * leaves the buttons without effect.
 */
using System;
using Plugin.Geolocator;
using System.Timers;
using Xamarin.Forms;

namespace DorneVel
{
    public partial class FormDebFinInter : ContentPage

    {
        private ViewModelActes _viewmodel;

        public FormDebFinInter(ViewModelActes vm, string nomprenomAidant)
        {

            InitializeComponent();
            _viewmodel = vm;
            _viewmodel.Nomprenomaidant = nomprenomAidant;
            // Heure is set once here so the time shows before the first tick, one second later.
            _viewmodel.Heure = DateTime.Now.ToShortTimeString();
            Timer timer = new Timer();

            timer.Interval = 1000;
            timer.Elapsed += timer_Tick;
            timer.Enabled = true;

            this.BindingContext = _viewmodel;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            _viewmodel.Heure = DateTime.Now.ToShortTimeString();
        }

        void BTN_Deb_Click(object sender, EventArgs e)
        {
            ClassDataBD myc = new ClassDataBD();
            TelConfig telconfig = myc.GetTelConfig();
            if (telconfig.NFCouQR == "N")
            {
                // "D" tells the NFC page this scan starts the intervention; the end button passes
                // "F".
                Navigation.PushModalAsync(new FormNFC("D"));
            }
        }

        void BTN_Fin_Click(object sender, EventArgs e)
        {
            ClassDataBD myc = new ClassDataBD();
            TelConfig telconfig = myc.GetTelConfig();
            if (telconfig.NFCouQR == "N")
            {
                Navigation.PushModalAsync(new FormNFC("F"));
            }
        }

    }
}
