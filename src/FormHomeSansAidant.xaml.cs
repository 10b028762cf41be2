/*
 * Assigns the device to a worker, either by picking one from a list filled by RempliAidant or by
 * typing a code. Both buttons take the same path: show a busy indicator, then on a background
 * thread read the current TelConfig, delete it and insert a copy that differs only in the chosen
 * code, run dorefresh, and open FormHome with a new ViewModelHome unless saving failed. The typed
 * path checks the code with cherchesal before saving and again afterwards to decide what to show.
 */
using System;

using Xamarin.Forms;
using DorneVel.Droid;

using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using Android.Net;
using Android.Content;


namespace DorneVel
{
    public partial class FormHomeSansAidant : ContentPage
    {
        ViewModelHomeSansAidant _viewModel;
        /// <summary>
        /// Pick and entre are looked up from the XAML in the constructor; entre refers to the same
        /// control named "entry" that the handlers also read directly.
        /// </summary>
        public Picker Pick { get; set; }
        public Entry entre { get; set; }
        public StackLayout stak;
        Picker pick;
        Entry _entre;

        public FormHomeSansAidant(ViewModelHomeSansAidant vm)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            _viewModel = vm;
            vm.RempliAidant();
            Pick = this.FindByName<Picker>("Picker1");
            entre = this.FindByName<Entry>("entry");
            BindingContext = _viewModel;
            // The list is rebuilt from PlAidant after RempliAidant, one CodeNomPrenom string per
            // worker; BTN_Valider later takes the code back out of these strings.
            Pick.Items.Clear();
            foreach (ViewModelHomeSansAidant r in vm.PlAidant)
            {
                Pick.Items.Add(r.CodeNomPrenom);
            }
        }



        async private void BTN_ValiderEntry_Click(object sender, EventArgs e)
        {
            // Set when the configuration could not be saved, so the home screen is not opened.
            bool fail = false;
            Device.BeginInvokeOnMainThread(() =>
            {

                ((Button)sender).IsVisible = false;
                ActivityIndicator ProgressIndicator = this.FindByName<ActivityIndicator>("AI");
                ProgressIndicator.IsVisible = true;
                ProgressIndicator.IsRunning = true;

            });
            // The outer catch swallows anything the task throws outside the inner try, leaving
            // fail unset.
            try
            {
                await Task.Run(() =>
                {
                    // An empty string skips the save entirely; the later cherchesal check then
                    // decides what the user sees.
                    if (entry.Text != "")
                    {
                        ClassDataBD cd = new ClassDataBD();
                        try
                        {
                            // A non-zero result from cherchesal counts as a found code; only then
                            // is the configuration rewritten.
                            if (cd.cherchesal(entry.Text) != 0)
                            {



                                // The old TelConfig is read before delTelConf so every other
                                // setting can be copied into the new row; only the code argument
                                // changes.
                                TelConfig tel = cd.GetTelConfig();
                                cd.delTelConf();
                                string cer = entre.Text;
                                cd.insertTelConfig("", tel.FinUniquement, tel.NFCouQR, tel.AffacteDebut, tel.AffacteFin, tel.PlNbAvant, tel.TelTout, tel.DureeTel, tel.SMS, tel.DelaiSynchro, tel.MessHisto, tel.RaZaFaire, tel.StopTel, tel.Partiel, cer, tel.LocalisationGPS,tel.DetailClient,tel.MotifMsg,tel.DelaiFinInter,tel.MesureActe,tel.PlanningBenef);



                                Class1Myservice myservice = new Class1Myservice();
                                // dorefresh runs only after the new row has been inserted.
                                myservice.dorefresh();

                            }

                        }
                        catch (Exception)
                        {
                            fail = true;
                        }
                    }
                });
            }
            catch (System.Exception)
            {

            }
                ClassDataBD cd2 = new ClassDataBD();
            // The code is looked up again after the background work; a result of 0 shows the
            // unknown-code alert and restores the button without navigating.
            if (cd2.cherchesal(entry.Text) == 0)
            {
                DisplayAlert("Erreur", "Votre code intervenant inexistant", "Ok");
                Device.BeginInvokeOnMainThread(() =>
                {
                    ((Button)sender).IsVisible = true;
                    ActivityIndicator ProgressIndicator = this.FindByName<ActivityIndicator>("AI");
                    ProgressIndicator.IsVisible = false;
                    ProgressIndicator.IsRunning = false;
                });
            }
            else
            {
                ((Button)sender).IsVisible = true;
                ActivityIndicator ProgressIndicator = this.FindByName<ActivityIndicator>("AI");
                ProgressIndicator.IsVisible = false;
                ProgressIndicator.IsRunning = false;
                // With a found code but a failed save, the alert is shown and the page stays open,
                // so the user can try again.
                if (fail)
                {
                    await DisplayAlert("Attention", "La récupération de TelConfig n'a pas abouti", "OK");
                    return;
                }
                ViewModelHome vm = new ViewModelHome();
                await Navigation.PushModalAsync(new FormHome(vm));
            }
        }

        async private void BTN_Valider_Click(object sender, EventArgs e)
        {
            // Set when the configuration could not be saved, so the home screen is not opened.
            bool fail = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                // With no selection (SelectedIndex -1), no indicator is shown, nothing is saved
                // and no page opens.
                if (Pick.SelectedIndex != -1)
                {
                    ((Button)sender).IsVisible = false;
                    ActivityIndicator ProgressIndicator = this.FindByName<ActivityIndicator>("AI1");
                    ProgressIndicator.IsVisible = true;
                    ProgressIndicator.IsRunning = true;
                }
            });
            await Task.Run(() =>
            {
                if (Pick.SelectedIndex != -1)
                {
                    ClassDataBD cd = new ClassDataBD();
                    try
                    {

                        TelConfig tel = cd.GetTelConfig();
                        cd.delTelConf();
                        // The code is the text before the first '-', trimmed; for example "A12 - X
                        // Y" gives "A12".
                        string cer = Pick.Items[Pick.SelectedIndex].Split('-')[0].Trim().TrimEnd();
                        cd.insertTelConfig("", tel.FinUniquement, tel.NFCouQR, tel.AffacteDebut, tel.AffacteFin, tel.PlNbAvant, tel.TelTout, tel.DureeTel, tel.SMS, tel.DelaiSynchro, tel.MessHisto, tel.RaZaFaire, tel.StopTel, tel.Partiel, cer, tel.LocalisationGPS,tel.DetailClient,tel.MotifMsg, tel.DelaiFinInter,tel.MesureActe,tel.PlanningBenef);

                        Class1Myservice myservice = new Class1Myservice();
                        myservice.dorefresh();

                    }
                    catch (Exception)
                    {
                        fail = true;
                    }

                }
            });
            // The same selection check decides whether the button is restored and FormHome opened;
            // a failed save stops before navigation.
            if (Pick.SelectedIndex != -1)
            {
                ((Button)sender).IsVisible = true;
                ActivityIndicator ProgressIndicator = this.FindByName<ActivityIndicator>("AI1");
                ProgressIndicator.IsVisible = false;
                ProgressIndicator.IsRunning = false;
                if (fail)
                {
                    await DisplayAlert("Attention", "La récupération de TelConfig n'a pas abouti", "OK");
                    return;
                }
                ViewModelHome VM = new ViewModelHome();
                await Navigation.PushModalAsync(new FormHome(VM));
            }
            }
    }
}
