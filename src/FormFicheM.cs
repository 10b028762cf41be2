/*
 * Shows a person's file from ViewModelFicheM. The constructor loads the main information, then the
 * extra information, ignoring any failure in the extra part. The button fetches fresh extra
 * information and reloads it on a background task, with the "AI" spinner shown meanwhile. Errors
 * there are swallowed, and the button always comes back.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    public partial class FormFicheM : ContentPage
    {
        private ViewModelFicheM _viewmodel;
        private string _aide;

        public FormFicheM(ViewModelFicheM vm, string aide)
        {
            InitializeComponent();
            _viewmodel = vm;
            _aide = aide ;
            // Unlike the extra information below, a failure here is not caught and stops the page
            // from being built.
            _viewmodel.rempliinfo(_aide);
            
            try
            { 
                _viewmodel.rempliinfoCompl(_aide);
            }
            catch (Exception ex)
            {

            }
            this.BindingContext = _viewmodel;
        }

        async void Btn_InfoComplementaires_Click(object sender, EventArgs e)
        {



            Device.BeginInvokeOnMainThread(() =>
            {
                ((Button)sender).IsVisible = false;
                ActivityIndicator AI = this.FindByName<ActivityIndicator>("AI");
                AI.IsVisible = true;
                AI.IsRunning = true;
            });

            await Task.Run(() =>
            {
                try
                {
                    // The extra information is fetched first and then loaded into the view model,
                    // so the reload sees the new data.
                    _viewmodel.chercheInfoCompl(_aide);
                   _viewmodel.rempliinfoCompl(_aide);
                }
                catch (Exception ex)
                {
                }

            });

            ((Button)sender).IsVisible = true;
            ActivityIndicator AI1 = this.FindByName<ActivityIndicator>("AI");
            AI1.IsVisible = false;
            AI1.IsRunning = false;


        }


    }
}
