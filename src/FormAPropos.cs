/*
 * Shows the "A Propos" page and runs a client reset on demand. The constructor asks the view model
 * to load the device IMEI, binds to it, and adds a double-tap on the page image that opens the
 * FormMdpIntune popup. The button handler hides itself and shows the "AI" spinner, then does the
 * reset on a background task. That task clears local clients, calls the web service's
 * reinitmyclient at the configured address, and starts a "SYNCLIENT" refresh. Afterwards the
 * handler restores the page and shows an alert if any step threw.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Telephony;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using DorneVel.Droid;
using DorneVel.Droid.weblorralio;

namespace DorneVel
{
    public partial class FormAPropos : ContentPage
    {
        private ViewModelApropos _vm;


        public FormAPropos( ViewModelApropos VM)
        {
            InitializeComponent();
            this.Title = "A Propos";
            _vm = VM;
            _vm.rempliIMEI();
            Image img = this.FindByName<Image>("monimage");
 
       
            var TapGestureRecognizer = new TapGestureRecognizer();
            // The popup opens on a double tap only, so a single touch on the image does nothing.
            TapGestureRecognizer.NumberOfTapsRequired = 2;

            TapGestureRecognizer.Tapped += (s, e) =>
            {
                Navigation.PushPopupAsync(new FormMdpIntune(), true);
            };

            img.GestureRecognizers.Add(TapGestureRecognizer);

            this.BindingContext = _vm;
        }

        async void button_Click(object sender, EventArgs e)
        {
            // Set when the reset fails, so the worker is told once the task is over.
            bool fail = false;

           
            
            
            // The UI changes are posted to the main thread, so they may appear slightly after the
            // background work has started.
            Device.BeginInvokeOnMainThread(() =>
            {
                ((Button)sender).IsVisible = false;
                ActivityIndicator AI = this.FindByName<ActivityIndicator>("AI");
                AI.IsVisible = true;
                AI.IsRunning = true;
            });
                // The web service calls and the local database work run off the UI thread so the
                // spinner keeps animating.
                await Task.Run(() =>
                {
                    try { 
                        Service1 WS = new Service1();
                        
                        ClassDataBD mydb = new ClassDataBD();
                        // Local clients are deleted before the server reset and the SYNCLIENT
                        // refresh run.
                        mydb.delClients();
                        Telws telws = mydb.gettelws();
                        WS.Url = telws.WebService;
                        // The device identifier from the telephony service is sent with the
                        // structure code to reinitmyclient.
                        string myid = ((TelephonyManager)Xamarin.Forms.Forms.Context.GetSystemService(Android.Content.Context.TelephonyService)).DeviceId;
                        string codestruc = telws.codestruct.TrimEnd();
                        if (telws != null)
                        {
                            WS.reinitmyclient(codestruc, myid);
                        };
                    
                        Class1Myservice myservice = new Class1Myservice();
                        myservice.doselectrefresh("SYNCLIENT");
                    }
                    catch (Exception ex)
                    {
                        fail = true;
                    }

                });

            // Any exception in the background steps ends up here as a single generic network
            // alert, and the remaining steps are skipped.
            if (fail)
            {
                await DisplayAlert("Erreur de synchro", "Réseau instable, réessayez ultérieurement", "OK");
            }
            ((Button)sender).IsVisible = true;
            ActivityIndicator AI1 = this.FindByName<ActivityIndicator>("AI");
            AI1.IsVisible = false;
            AI1.IsRunning = false;


        }

        /// <summary>
        /// Back is ignored while the spinner is visible, which means a reset is running. Returning
        /// true in both cases marks the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ActivityIndicator AI = this.FindByName<ActivityIndicator>("AI");
            if (AI.IsVisible==false)
            { base.OnBackButtonPressed(); }
            return true;
        }



    }
}
