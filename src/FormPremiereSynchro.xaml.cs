/*
 * Sets up the phone from an NFC tag on first use. Each NDEF tag goes to HandleNewTag, which takes
 * the first text record and pulls out a structure code and a web service address, decrypting them
 * when the text starts with "$$$". It stores them as a Telws row, runs the first configuration,
 * then reads TelConfig and picks a path: with no aidant code it syncs the shared tables and opens
 * the home page without aidant; otherwise it also syncs the planning and messages and replaces
 * MainPage with the home page. The three NFC handlers on the shared device are detached on the
 * back button, on either completed path and on failure.
 */
using DorneVel.Droid;
using NdefLibrary.Ndef;
using Plugin.Vibrate;
using Plugin.Vibrate.Abstractions;
using Poz1.NFCForms.Abstract;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using XLabs.Platform.Device;


namespace DorneVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// La page suivant la première connexion
    /// </summary>
    public partial class FormPremiereSynchro : ContentPage
    {
        /// <summary>
        /// Le device nfc
        /// </summary>
        private readonly INfcForms device;

        private StackLayout welcomePanel;
        /// <summary>
        /// Holds the text items of the last NDEF tag read; HandleNewTag replaces it on each scan.
        /// </summary>
        private ObservableCollection<string> macollection = new ObservableCollection<string>();
        /// <summary>
        /// L'idphone
        /// </summary>
        public string idphone;
        private Switch IsWriteable;
        /// <summary>
        /// Created here so the connect and disconnect handlers can set IsToggled on it.
        /// </summary>
        private Switch IsConnected = new Switch();
        private Switch IsNDEFSupported;
        private readonly IDevice _device;
        private ViewModelProgressBar _viewmodel;

        /// <summary>
        /// Le constructeur
        /// </summary>
        /// <param name="vm">Le viewmodel</param>
        public FormPremiereSynchro(ViewModelProgressBar vm)
        {
            InitializeComponent();
            _device = AndroidDevice.CurrentDevice;
            _viewmodel = vm;
            _viewmodel.initAI();
            _viewmodel.Text = "Veuillez scanner la puce NFC pour paramétrer le mobile";
            BindingContext = _viewmodel;

            // Read device from Dependency Service  
            device = DependencyService.Get<INfcForms>();
            // Register for Event  
            device.NewTag += new EventHandler<NfcFormsTag>(HandleNewTag);
            // These three handlers stay attached until the back button, a completed
            // configuration or a failed one (before the page is replaced) removes them.
            device.TagConnected += device_TagConnected;
            device.TagDisconnected += device_TagDisconnected;
        }

        #region ctor

        /// <summary>
        /// Methode qui gère le bouton retour du telephone
        /// </summary>
        /// <returns> Toujours vrai </returns>
        protected override bool OnBackButtonPressed()
        {
            // Removing a new delegate instance works because C# matches event handlers by target
            // and method, not by delegate instance.
            device.NewTag -= new EventHandler<NfcFormsTag>(HandleNewTag);
            device.TagConnected -= device_TagConnected;
            device.TagDisconnected -= device_TagDisconnected;
            // Returns true whatever the base result, so the event always counts as handled.
            base.OnBackButtonPressed();
            return true;
        }

        private void device_TagDisconnected(object sender, NfcFormsTag e)
        {
            IsConnected.IsToggled = false;
        }

        void device_TagConnected(object sender, NfcFormsTag e)
        {
            // Runs on connect as well as on a new tag, so the bound view model gets lanceAI as
            // soon as a tag is near.
            _viewmodel.lanceAI();
            IsConnected.IsToggled = true;
        }

        /// <summary>
        /// Only text records are kept, each prefixed with "Text: ". Other record types are skipped,
        /// so a tag with no text record gives an empty list.
        /// </summary>
        private ObservableCollection<string> readNDEFMessage(NdefMessage message)
        {
            ObservableCollection<string> items = new ObservableCollection<string>();
            foreach (var record in message)
            {
                // CheckSpecializedType returns a Type, and the case guard compares it with
                // NdefTextRecord.
                switch (record.CheckSpecializedType(false))
                {
                    case var rec when rec == typeof(NdefTextRecord):
                        NdefTextRecord textRecord = new NdefTextRecord(record);
                        items.Add("Text: " + textRecord.Text);
                        break;

                }
            }

            return items;
        }
        // Handle NEW NFC Tag Event  


        /// <summary>
        /// Methode lancée quand l'on scanne un nouveau tag
        /// </summary>
        /// <param name="sender">L'envoyeur</param>
        /// <param name="e">Les arguments de l'envoyeur</param>
        public async void HandleNewTag(object sender, NfcFormsTag e)
        {
            // Called before the NDEF check; a tag without NDEF support leads to nothing else.
            _viewmodel.lanceAI();
            if (e.IsNdefSupported)
            {
                IVibrate vibrator = CrossVibrate.Current;
                // The status text is changed through the main thread instead of directly from the
                // tag event.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _viewmodel.lanceAI();
                    _viewmodel.Text = "Chargement des données, veuillez patienter...";
                });
                vibrator.Vibration(700);






                // Only the first text record (index 0) is used below.
                macollection = readNDEFMessage(e.NdefMessage);
                if (macollection.Count != 0)
                {
                    // In the plain format the fields are split on '#': field 0 without "Text: " is
                    // the structure code and field 4 is the web service. For example, "Text:
                    // A#b#c#d#W" gives codestruc "A" and webservice "W".
                    string[] champs = macollection[0].Split('#');
                    string codestruc = "";
                    string webservice = "";
                    // A payload starting with "$$$" after the prefix is split on '8' instead.
                    // Field 0 loses the prefix and the marker, then it and field 4 go through
                    // cryptage.decrypte.
                    if (macollection[0].Replace("Text: ", "").StartsWith("$$$"))
                    {
                        champs = macollection[0].Split('8');
                        cryptage crypte = new cryptage();
                        codestruc = crypte.decrypte(champs[0].Replace("Text: ", "").Replace("$$$", ""));
                        webservice = crypte.decrypte(champs[4]);
                    }
                    else
                    {
                        codestruc = champs[0].Replace("Text: ", "");
                      
                        webservice = champs[4];
                    }
                    // The Telws row is inserted before dofirstconf runs.
                    ClassDataBD bd = new ClassDataBD();
                    Telws tel = new Telws();
                    tel.codestruct = codestruc;
                    tel.WebService = webservice;
                    bd.database.Insert(tel);
                    DorneVel.Droid.Class1Myservice bkg = new DorneVel.Droid.Class1Myservice();
                    try
                    {
                        
                        bkg.dofirstconf();
                    }
                    catch (Exception)
                    {
                        // A failed first configuration only shows this alert; the flow still goes
                        // on to read TelConfig.
                        await DisplayAlert("Erreur", "Erreur lors de la première configuration (Peut être due à une erreur d'encodage de la puce)", "OK");
                    }
                    // Any exception in the block below, including one from config itself, lands in
                    // the final catch, which restarts this page.
                    TelConfig config = bd.GetTelConfig();
                    try
                    {
                        if ((config.CodeAidant == null || config.CodeAidant == ""))
                        {
                            // Detached before the long sync, so a tag scanned during it no longer
                            // reaches this method.
                            device.NewTag -= new EventHandler<NfcFormsTag>(HandleNewTag);
                            device.TagConnected -= device_TagConnected;
                            device.TagDisconnected -= device_TagDisconnected;
                            bkg.dorefreshsansaidant();
                            // The syncs run off the UI thread, each in its own try, so one failing
                            // table does not stop the ones after it.
                            await Task.Run(() => {
                                
                                
                                try
                                {

                                    bkg.doselectrefresh("SYNCSALARIE");
                                }
                                catch (Exception)
                                {
                                    
                                }
                                try
                                {

                                    bkg.doselectrefresh("SYNCACTES");
                                }
                                catch (Exception)
                                {

                                }
                                try
                                {

                                    bkg.doselectrefresh("SYNCLIENT");
                                }
                                catch (Exception)
                                {

                                }
                                try
                                {

                                    bkg.doselectrefresh("SYNCMOTIFS");
                                }
                                catch (Exception)
                                {

                                }
                                try
                                {

                                    bkg.doselectrefresh("SYNCONTACT");
                                }
                                 catch (Exception)
                                {
                                    
                                }
                                
                            });
                            ViewModelHomeSansAidant vmhome = new ViewModelHomeSansAidant();
                            // Pushed modally over this page, while the aidant path replaces
                            // MainPage.
                            await Navigation.PushModalAsync(new FormHomeSansAidant(vmhome));
                        }
                        else
                        {

                            // This path adds SYNCPLAN and GETMESS and has no try per call. The
                            // first failing sync skips the rest, and through the await it reaches
                            // the catch below.
                            bkg.dorefreshPREMIEREAVECAIDANT();
                            await Task.Run(() => {
                                bkg.doselectrefresh("SYNCSALARIE");
                                bkg.doselectrefresh("SYNCACTES");
                                bkg.doselectrefresh("SYNCLIENT");
                                bkg.doselectrefresh("SYNCMOTIFS");
                                bkg.doselectrefresh("SYNCONTACT");
                                bkg.doselectrefresh("SYNCPLAN");
                                bkg.doselectrefresh("GETMESS");
                            }

                            );
                            // Unlike the path without aidant, the handlers stay attached during
                            // this sync and are removed only once it succeeds.
                            device.NewTag -= new EventHandler<NfcFormsTag>(HandleNewTag);
                            device.TagConnected -= device_TagConnected;
                            device.TagDisconnected -= device_TagDisconnected;
                            ViewModelHome vmh = new ViewModelHome();
                            Xamarin.Forms.Application.Current.MainPage = new FormHome(vmh);
                        }
                    }
                    catch
                    {
                        // After the alert, a new setup page with a fresh view model replaces
                        // MainPage, and its constructor attaches the NFC handlers again for
                        // another scan.
                        await DisplayAlert("Attention", "La récupération de TelConfig n'a pas abouti (IMEI du téléphone non enregistré dans la base de données ou problème réseau)", "Quitter");
                        device.NewTag -= new EventHandler<NfcFormsTag>(HandleNewTag);
                        device.TagConnected -= device_TagConnected;
                        device.TagDisconnected -= device_TagDisconnected;
                        ViewModelProgressBar vmpb = new ViewModelProgressBar();
                        Xamarin.Forms.Application.Current.MainPage = new FormPremiereSynchro(vmpb);

                    }

                }
                else
                {
                    // Reached when the tag supports NDEF but holds no text record.
                    await DisplayAlert("Information", "La puce NFC n'est pas paramétrée", "OK");
                }
            }

        }

        #endregion
    }
}
