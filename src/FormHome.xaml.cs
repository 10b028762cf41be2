/*
 * Drives the home screen: on creation it loads the worker name and the three counters filled by
 * RempliNbMsg, RempliNbModifPlan and rempliNbPtgNonEnvoyes into the bound view model. It then
 * keeps a clock refreshed every second and the counters every 200 seconds. Most buttons open a
 * modal page with a fresh view model. The distress button stores a message with a GPS position,
 * pushes pending messages through the service and dials a stored contact. The sync button runs a
 * fixed chain of service steps on a background thread while every other button is disabled.
 * majcompteurs is the one routine through which timers, sync and cleared notifications reload the
 * counters.
 */
using System;

using Xamarin.Forms;
using Android.Content.PM;
using DorneVel.Droid;
using Android.OS;
using Plugin.Geolocator;
using System.Timers;
using System.Threading.Tasks;
using XamForms.Controls;
using System.Runtime.CompilerServices;
using Android.Provider;
using Android.Content;
using Android.Net;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;

namespace DorneVel
{
    public partial class FormHome : ContentPage
    {
        /// <summary>
        /// Shared by every handler; counters and the PreviousNbMsg/PreviousPlan values are refilled
        /// or reset through this single instance.
        /// </summary>
        ViewModelHome _viewmodel;

        public FormHome(ViewModelHome vm)
        {
            InitializeComponent();
            // Must run before the check below, which compares the filled NomAidant with the
            // literal "REDEMARRAGE REQUIS"; on a match the alert is shown but the page is still
            // built and bound.
            vm.RempliNomAidant();
            if (vm.NomAidant == "REDEMARRAGE REQUIS")
            {
                DisplayAlert("Erreur", "Aidant non trouvé (aidant non actif)", "OK");
            }
            _viewmodel = vm;
            // The counters are filled before BindingContext is set, so the first layout already
            // shows them.
            _viewmodel.RempliNbMsg();
            _viewmodel.RempliNbModifPlan();
            _viewmodel.rempliNbPtgNonEnvoyes();
            _viewmodel.Heure = DateTime.Now.ToShortTimeString();
            // Clock timer: fires every 1000 ms and rewrites Heure; setting Enabled to true starts
            // it just as Start() does for the second timer.
            Timer time = new Timer { Interval = 1000 };
            time.Elapsed += timer_Tick;
            time.Enabled = true;
            BindingContext = _viewmodel;

            // Counter timer: 200000 ms, so every 200 seconds majcpt reloads the three counters
            // through majcompteurs.
            Timer minuteur = new Timer { Interval = 200000};
            minuteur.Elapsed += majcpt;
            minuteur.Start();



        }

        /// <summary>
        /// Only the short time string is kept, so the shown clock changes once per minute although
        /// it is recomputed each second.
        /// </summary>
        void timer_Tick(Object sender, EventArgs e)
        {
            _viewmodel.Heure = DateTime.Now.ToShortTimeString();
        }

        private bool IsAirplaneModeOn(Context context)
        {
            return Settings.Global.GetInt(context.ContentResolver, Settings.Global.AirplaneModeOn) != 0;
        }

        /// <summary>
        /// Adapts the System.Timers elapsed signature to majcompteurs.
        /// </summary>
        public void majcpt(object sender, ElapsedEventArgs e)
        {
            majcompteurs();
        }

        /// <summary>
        /// Reloads the counters in the same order as the constructor; called by the counter timer,
        /// after a sync and after opening messages or planning.
        /// </summary>
        public void majcompteurs()
        {
            _viewmodel.RempliNbMsg();
            _viewmodel.RempliNbModifPlan();
            _viewmodel.rempliNbPtgNonEnvoyes();
        }

        async private void Btn_DATI_Click(object sender, EventArgs e)
        {
            var answer = await DisplayAlert("Attention", "Confirmez-vous l’envoi de la demande de détresse du Dispositif d’Alarme du Travailleur Isolé(DATI) Conformément aux articles L 230 - 2 et R 237 - 10 du code du travail ?", "Oui", "Non");
            // Nothing is sent unless the worker answers "Oui" in the confirmation dialog.
            if (answer)
            {
                    string numplac = _viewmodel.Placode;
                    string nomaid = _viewmodel.NomAidant;
                    DateTime dh = DateTime.Now;
                    // Both coordinates stay at 9999 when the position request throws or times out,
                    // because the empty catch leaves them untouched; the message is still stored
                    // and sent.
                    double lati = 9999;
                    double longi = 9999;
                    try
                    {
                            var locator = CrossGeolocator.Current;
                            // Accuracy is requested at 50 and the request is given 10000 as its
                            // timeout before it fails into the catch below.
                            locator.DesiredAccuracy = 50;
                            var position = await locator.GetPositionAsync(10000);

                            lati = position.Latitude;
                            longi = position.Longitude;

                    }
                    catch
                    {
                    }

                    ClassDataBD cd = new ClassDataBD();
                    // The text carries name, code and coordinates; after a failed position request
                    // it ends in "9999-9999".
                    cd.insertmessage(dh, "E", "Au secours ! Message de detresse envoyé par " + nomaid + ", code aidant: " + numplac + ". Position GPS(latitude-longitude): " + lati.ToString() + "-" + longi.ToString(), false, 0, false, "", false, numplac);
                    Class1Myservice myservice = new Class1Myservice();
                    // SENDMESS is requested right away so the stored distress message is pushed
                    // before the phone call is attempted.
                    myservice.doselectrefresh("SENDMESS");

                    TELCONTACT detresse = cd.getDetresse();
                    try
                    {
                        // The call is attempted after the message is queued; a missing contact or
                        // dialer failure does not undo the alert itself, and the worker is told.
                        DependencyService.Get<IPhoneCall>().MakeQuickCall(detresse.Telephone1);
                    }
                    catch
                    {
                        await DisplayAlert("Erreur", "L'appel de détresse n'a pas pu être passé", "OK");
                    }
            }

        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the back button cannot leave
        /// the home page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// The structure, urgency and directory pages all take a ViewModelUrgence; each click
        /// builds a new instance.
        /// </summary>
        private void BTN_AppelStruct_Click(object sender, EventArgs e)
        {

            ViewModelUrgence vm = new ViewModelUrgence();
            Navigation.PushModalAsync(new FormStructure(vm));

        }

        private async void BTN_RappelezMoi_Click(object sender, EventArgs e)
        {

            ViewModelRappel vm = new ViewModelRappel();
            await Navigation.PushModalAsync(new FormRappelezMoi(vm));

        }

        private void BTN_Urgence_Click(object sender, EventArgs e)
        {
            ViewModelUrgence vm = new ViewModelUrgence();
            Navigation.PushModalAsync(new FormUrgence(vm));
        }

        async private void Btn_ForceSyncro_Click(object sender, EventArgs e)
        {
            // Written inside the background task and read only after that task has been awaited.
            bool fail = false;

            // Controls are hidden and disabled on the main thread before the work starts, so no
            // other page, the distress button included, can be opened during a sync.
            Device.BeginInvokeOnMainThread(() =>
            {

                ((Button)sender).IsVisible = false;
                ActivityIndicator AI = this.FindByName<ActivityIndicator>("AI");
                ProgressBar progressBar = this.FindByName<ProgressBar>("progress");
                progressBar.IsVisible = true;
                AI.IsVisible = true;
                AI.IsRunning = true;
                BTN_AppelRepertoire.IsEnabled = false;
                BTN_DATI.IsEnabled = false;
                BTN_AppelStruct.IsEnabled = false;
                BTN_APropos.IsEnabled = false;
                BTN_Enregistrement.IsEnabled = false;
                BTN_Messagerie.IsEnabled = false;
                BTN_Planning.IsEnabled = false;
                BTN_RappelezMoi.IsEnabled = false;
                BTN_Urgence.IsEnabled = false;
            });

            await Task.Run(() =>
            {
                try
                {
                    Class1Myservice myservice = new Class1Myservice();
                    myservice.doselectrefresh("FRESH");
                    // A result of exactly 1 from TestIf_RaZ runs dofirstconf before the planning
                    // is cleared; any other value skips it.
                    if (myservice.TestIf_RaZ() == 1)
                    {
                        myservice.dofirstconf();
                    }
                    myservice.doselectrefresh("CLEARPLAN");
                    // Each step adds 0.1, and there are ten increments in total (one after each
                    // step), so the bar reaches 1.0 at the end.
                    increase();
                    // The first exception stops all remaining steps, so each later step runs only
                    // when every earlier one succeeded; the bar stays at the fraction it had
                    // reached until it is reset below.
                    myservice.doselectrefresh("SYNCSALARIE");
                    increase();
                    myservice.doselectrefresh("SENDMESS");
                    increase();
                    myservice.doselectrefresh("SENPOINTAGE");
                    increase();
                    myservice.doselectrefresh("SYNCACTES");
                    increase();
                    myservice.doselectrefresh("SYNCLIENT");
                    increase();
                    myservice.doselectrefresh("SYNCMOTIFS");
                    increase();
                    myservice.doselectrefresh("SYNCONTACT");
                    increase();
                    myservice.doselectrefresh("SYNCPLAN");
                    increase();
                    myservice.doselectrefresh("GETMESS");
                    increase();
                }
                catch (Exception)
                {
                    fail = true;

                }

            });

            // The controls are restored whether or not the sync failed; on failure the alert is
            // awaited first.
            if (fail)
            {
                await DisplayAlert("Erreur de synchro", "Réseau instable, réessayez ultérieurement", "OK");
            }

            ((Button)sender).IsVisible = true;
            ActivityIndicator AI2 = this.FindByName<ActivityIndicator>("AI");
            ProgressBar progress = this.FindByName<ProgressBar>("progress");
            progress.IsVisible = false;
            // Resetting to 0 lets the next sync start from an empty bar, since increase only ever
            // adds.
            progress.Progress = 0;
            AI2.IsVisible = false;
            AI2.IsRunning = false;
            BTN_AppelRepertoire.IsEnabled = true;
            BTN_AppelStruct.IsEnabled = true;
            BTN_APropos.IsEnabled = true;
            BTN_Enregistrement.IsEnabled = true;
            BTN_Messagerie.IsEnabled = true;
            BTN_DATI.IsEnabled = true;
            BTN_Planning.IsEnabled = true;
            BTN_RappelezMoi.IsEnabled = true;
            BTN_Urgence.IsEnabled = true;
            // The counters are reloaded because the sync steps may have fetched new messages or
            // planning changes.
            majcompteurs();
        }

        /// <summary>
        /// Not awaited by its callers, so the bar moves in parallel with the sync steps. Each step
        /// moves it on the main thread, one after the other, so none is lost.
        /// </summary>
        private async Task increase()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ProgressBar progressBar = this.FindByName<ProgressBar>("progress");
                progressBar.Progress += 0.1;

            });
        }

        /// <summary>
        /// Works in two passes: the page opens at once with stored messages, then a background
        /// fetch refills the same view model and the list is scrolled.
        /// </summary>
        async private void BTN_Messagerie_Click(object sender, EventArgs e)
        {
            ClassDataBD cd = new ClassDataBD();
            try
            {
                ViewModelMessagerie vmMessagerie = new ViewModelMessagerie();

                FormMessagerie formmess = new FormMessagerie();
                Device.BeginInvokeOnMainThread(() =>
                {

                    // When no message is stored for this Placode, a single "Bienvenue !" message
                    // is inserted so the list is not empty on first open.
                    if (cd.comptemess(_viewmodel.Placode) == 0)
                    {

                        cd.insertmessage(DateTime.Now, "R", "Bienvenue !", false, 0, true, "LORRALIO", false, _viewmodel.Placode);



                    }




                    vmMessagerie.RempliMessages();
                    formmess = new FormMessagerie(vmMessagerie);
                    // PreviousNbMsg is zeroed and the "message" notifications deleted before
                    // majcompteurs runs, so the recount starts from the cleared state.
                    _viewmodel.PreviousNbMsg = 0;
                    Navigation.PushModalAsync(formmess);
                    cd.delNotif("message");
                    majcompteurs();

                });

                await Task.Run(() =>
                {
                    // The one-second pause comes before the GETMESS fetch; the fetched messages
                    // are then loaded into the view model already bound to the open page.
                    System.Threading.Thread.Sleep(1000);

                    Class1Myservice myservice = new Class1Myservice();
                    myservice.doselectrefresh("GETMESS");
                    vmMessagerie.RempliMessages();

                });


                try
                {
                    // A failed scroll is ignored, and any other exception in the handler is
                    // swallowed by the outer catch, so the user sees no error here.
                    formmess.scroll();
                }
                catch (Exception)
                {

                }
            }
            catch (System.Exception)
            {

            }


        }

        private void BTN_Planning_Click(object sender, EventArgs e)
        {
            ClassDataBD cd = new ClassDataBD();
            // As with messages, the planning notification and PreviousPlan are cleared before
            // majcompteurs recounts.
            cd.delNotif("planning");
            _viewmodel.PreviousPlan = 0;
            majcompteurs();
            ViewModelPlanning vm = new ViewModelPlanning();
            // Placode is passed along to the planning page.
            Navigation.PushModalAsync(new FormPlanning(vm, _viewmodel.Placode));

        }

        private void BTN_Repertoire_Click(object sender, EventArgs e)
        {
            ViewModelUrgence vm = new ViewModelUrgence();
            Navigation.PushModalAsync(new FormRepertoire(vm));
        }

        private void BTN_Apropos_Click(object sender, EventArgs e)
        {
            ViewModelApropos vm = new ViewModelApropos();
            Navigation.PushModalAsync(new FormAPropos(vm));
        }

       /// <summary>
       /// The stored TelConfig picks the page: with FinUniquement false, FormDebFinInter opens with
       /// the worker name; otherwise only NFCouQR equal to "N" opens FormNFC with "F", and any
       /// other value opens nothing.
       /// </summary>
       private void BTN_Realisation_Click(object sender, EventArgs e)
        {
            ClassDataBD cd = new ClassDataBD();
            TelConfig tel = cd.GetTelConfig();
            if (tel.FinUniquement == false)
            {
                ViewModelActes vm = new ViewModelActes();
                Navigation.PushModalAsync(new FormDebFinInter(vm, _viewmodel.NomAidant));
                

            }
            else
            {
                    if (tel.NFCouQR == "N")
                    {
                        Navigation.PushModalAsync(new FormNFC("F"));
                    }

            }
        }
    }
}
