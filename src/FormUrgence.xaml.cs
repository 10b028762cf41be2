/*
 * Shows the page of emergency numbers, each on its own button, from the given view model. A tap
 * asks for confirmation and then dials the number through the platform's `IPhoneCall` service.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    public partial class FormUrgence : ContentPage
    {
        ViewModelUrgence _viewModel;
        public FormUrgence(ViewModelUrgence vmUrgence)
        {
            InitializeComponent();
            // `RempliUrgence` runs before the view model becomes the binding context, so the
            // bindings first see the model after that call.
            vmUrgence.RempliUrgence();
            _viewModel = vmUrgence;
            BindingContext = _viewModel;
        }

        async void BTN_NumUrgence_Click(object sender, EventArgs e)
        {
            // The tapped button's own text is the number dialled. An empty text shows an alert
            // instead of a call.
            var num = ((Button)sender).Text;
            try
            {
                if (num == "")
                {
                    await DisplayAlert("Alert", "Specify the number to start the call.", "OK");
                }
                else
                {
                    var ok = await DisplayAlert("", "Confirmer l'appel", "Oui", "Annuler");
                    if (ok)
                    {
                        var callTo = DependencyService.Get<IPhoneCall>();
                        // The call is placed only when the user picks the affirmative button of
                        // the confirmation dialog.
                        callTo.MakeQuickCall(num);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
    
}
