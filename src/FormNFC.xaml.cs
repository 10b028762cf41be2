/*
 * Records the start or the end of a visit when an NFC tag is scanned, in the mode chosen by the
 * constructor argument. The constructor subscribes to the INfcForms events, and HandleNewTag reads
 * the first text record of each NDEF tag and takes a client code from it. It then loads the config
 * and the worker's last stored record from ClassDataBD. The mode and the type of that last record
 * decide whether the worker must confirm, which page follows, and whether a record is stored here.
 * Page changes are posted to the main thread, while a background task gets the GPS position,
 * inserts the record, compares the clock with an NTP server and calls doselectrefresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Poz1.NFCForms.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using bcl = System.Collections;
using DorneVel.Droid;
using XLabs.Platform.Device;
using Plugin.Geolocator;
using System.Threading;
using Plugin.Geolocator.Abstractions;
using System.Timers;

namespace DorneVel
{
    public partial class FormNFC : ContentPage
    {
        /// <summary>
        /// Replaced by the text records of each scanned NDEF tag; only its first entry is read
        /// afterwards.
        /// </summary>
        private ObservableCollection<string> macollection = new ObservableCollection<string>();
        /// <summary>
        /// Holds "Début" or "Fin". HandleNewTag compares it with "Début" to pick the start or the
        /// end branch, so the literal set in the constructor and the one tested there must stay the
        /// same.
        /// </summary>
        string DebFin;

        /// <summary>
        /// Resolved once per page. The same instance is used to subscribe and to unsubscribe, which
        /// -= needs in order to remove the handlers.
        /// </summary>
        protected readonly INfcForms device;

        private StackLayout welcomePanel;
        public string idphone;
        private Xamarin.Forms.Switch IsWriteable;
        /// <summary>
        /// Created in code and toggled by the tag connect and disconnect handlers.
        /// </summary>
        private Xamarin.Forms.Switch IsConnected = new Xamarin.Forms.Switch();   //Switch        
        private Xamarin.Forms.Switch IsNDEFSupported;
        /// <summary>
        /// XLabs device set in the constructor; HandleNewTag reads its Id.
        /// </summary>
        private readonly IDevice _device;

        private Color _textColor;
        /// <summary>
        /// Plain property without change notification. The constructor sets it before assigning
        /// BindingContext, so bindings read the final colour when the context is set; a later
        /// assignment would not reach bound views.
        /// </summary>
        public Color TextColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
            }
        }


        /// <summary>
        /// debutOuFin "D" opens the page in start mode with a green label. Any other value, null
        /// included, gives end mode with the #FE6F01 colour.
        /// </summary>
        public FormNFC(string debutOuFin)
        {
            InitializeComponent();
            if (debutOuFin == "D")
            {
                DebFin = "Début";
                TextColor = Color.Green;
            }
            else
            {
                DebFin = "Fin";
                TextColor = Color.FromHex("#FE6F01");
            }
            // lab is the label declared in the XAML and created by InitializeComponent, so this
            // line must follow that call.
            lab.Text = DebFin;
            _device = XLabs.Platform.Device.AndroidDevice.CurrentDevice;


            // An INfcForms implementation must be registered with DependencyService, since the
            // three subscriptions below use the result directly.
            device = DependencyService.Get<INfcForms>();
            device.NewTag += HandleNewTag;
            device.TagConnected += device_TagConnected;
            device.TagDisconnected += device_TagDisconnected;

            // Binding to the page itself lets the XAML bind to TextColor.
            this.BindingContext = this;

        }
        /// <summary>
        /// Detaches the three NFC handlers so the device service no longer calls this page on later
        /// scans.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            device.NewTag -= HandleNewTag;
            device.TagConnected -= device_TagConnected;
            device.TagDisconnected -= device_TagDisconnected;
            base.OnBackButtonPressed();
            // Returns true whatever the base call returned, which tells Xamarin.Forms the press
            // has been handled.
            return true;
        }


        /// <summary>
        /// The connect and disconnect events only mirror the tag state into IsConnected; they play
        /// no part in recording.
        /// </summary>
        private void device_TagDisconnected(object sender, NfcFormsTag e)
        {
            IsConnected.IsToggled = false;
        }

        private void device_TagConnected(object sender, NfcFormsTag e)
        {
            IsConnected.IsToggled = true;
        }

        /// <summary>
        /// Builds a fresh collection holding one "Text: " prefixed entry per NDEF text record, in
        /// record order. Records of any other type are skipped, so a tag with no text record yields
        /// an empty collection. HandleNewTag strips the prefix again before parsing.
        /// </summary>
        private ObservableCollection<string> readNDEFMessage(NdefLibrary.Ndef.NdefMessage message)
        {
            ObservableCollection<string> macollection2 = new ObservableCollection<string>();
            foreach (NdefLibrary.Ndef.NdefRecord record in message)
            {
                // Only records whose specialised type is NdefTextRecord are converted, so the
                // NdefTextRecord constructor is never given another kind of record.
                if (record.CheckSpecializedType(false) == typeof(NdefLibrary.Ndef.NdefTextRecord))
                {
                    NdefLibrary.Ndef.NdefTextRecord textRecord = new NdefLibrary.Ndef.NdefTextRecord(record);
                    macollection2.Add("Text: " + textRecord.Text);
                }
            }
            return macollection2;
        }
        /// <summary>
        /// Runs on each NewTag event. Being async void, it returns to the NFC service at its first
        /// await, and the prompts, page changes and background work carry on after that.
        /// </summary>
        public async void HandleNewTag(object sender, NfcFormsTag e)
        {
            // Tags without NDEF support are ignored silently, without the vibration.
            if (e.IsNdefSupported == true)
            {
                // The 700 ms vibration confirms any NDEF read, even when the tag carries no usable
                // text and nothing else happens.
                Plugin.Vibrate.CrossVibrate.Current.Vibration(700);
                macollection = readNDEFMessage(e.NdefMessage);
                // The scan time is captured before any prompt, GPS wait or database work, so the
                // stored record carries the moment of the scan and not the moment of the insert.
                DateTime DateHeurePtg = DateTime.Now;

                // No text record means no client code, so the scan ends here.
                if (macollection.Count != 0)
                {
                    // Only the first text record is used; any further records on the tag are
                    // ignored.
                    string[] champs = macollection[0].Split('#');
                    string devi = _device.Id.ToString();
                    string editedText = "";
                    string codeadmin = "";
                    // The "Text: " prefix added by readNDEFMessage is removed before checking for
                    // the "$$$" marker.
                    if ((champs[0].Replace("Text: ", "")).StartsWith("$$$"))
                    {
                        // Marked tags are split again on the character '8' instead of '#'. The
                        // second piece, with trailing spaces trimmed, goes through
                        // cryptage.decrypte, and that result is used as the client code.
                        champs = macollection[0].Split('8');
                        cryptage myc = new cryptage();
                        codeadmin = myc.decrypte(champs[1].TrimEnd());
                        editedText = codeadmin;
                    }
                    else
                    {
                        // Plain tags hold "something#code". Example: "Text: A#1234 " splits on '#'
                        // to "Text: A" and "1234 ". TrimEnd gives "1234", which is wrapped as
                        // "@1234@", and removing the '@' characters gives "1234" again as
                        // editedText. A tag with no '#' holds no client code, and the scan is
                        // ignored apart from the vibration.
                        if (champs.Length < 2)
                        {
                            return;
                        }
                        codeadmin = "@" + champs[1].TrimEnd() + "@";
                        editedText = codeadmin.Replace("@", "");
                    }

                    // tc supplies the settings used below: TempCodeAidant as the worker code, and
                    // AffacteDebut, AffacteFin, Partiel, FinUniquement, DelaiFinInter and
                    // LocalisationGPS to choose pages, reminders and GPS use.
                    ClassDataBD bd = new ClassDataBD();
                    TelConfig tc = bd.GetTelConfig();
                    // lastpoint is the latest stored record for this worker, or null when there is
                    // none. Its type, "D" or "F", decides the branch below. Example: a last "D" in
                    // start mode means a second start in a row and triggers the prompt.
                    TELPointage lastpoint = bd.recupLastPtg(tc.TempCodeAidant);

                    // Any DebFin other than "Début" takes the end branch.
                    if (DebFin == "Début")
                    {

                        // The worker lookup runs before the try below. Its name goes into the
                        // confirmation alert and its PLACode into the stored record.
                        TELPLAIDANT tp = bd.getAidantByPlacode(tc.TempCodeAidant);
                        string aidant = tp.PLANomPrenom;
                        // The empty catch at the end of this block swallows any failure of the
                        // start branch, and the handler returns without a message.
                        try
                        {
                            // Start mode cases: a last record "D" asks for confirmation, while a
                            // last "F" or no record records the start directly. A last record of
                            // any other type matches neither test, and the scan does nothing more.
                            if (lastpoint != null)
                            {
                                if (lastpoint.type == "D")
                                {
                                    // The worker confirms a second consecutive start. "Non"
                                    // returns to the home page and records nothing. Both answers
                                    // leave the page, so a scan while the prompt is open is ignored.
                                    device.NewTag -= HandleNewTag;
                                    var result = await this.DisplayAlert("Information", "Vous avez enregistré 2 débuts, voulez-vous continuer ?", "Oui", "Non");
                                    // DisplayAlert returns true when the first button, Oui, is
                                    // pressed.
                                    if (result == true)
                                    {
                                        // Alerts and MainPage replacement must run on the main
                                        // thread, so they are posted there. The post returns at
                                        // once, and the background task below starts without
                                        // waiting for the page change.
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {

                                            TELPLAIDE client;
                                            string aide = "";
                                            // If cherchePlaide throws, or returns null so that
                                            // reading PLENomPrenom throws, the client code itself
                                            // is shown instead of a name.
                                            try { client = bd.cherchePlaide(editedText.Trim()); aide = client.PLENomPrenom; } catch { aide = editedText.Trim(); }
                                            // The alert is not awaited; MainPage is replaced right
                                            // after it is shown.
                                            this.DisplayAlert("Enregistrement", "Début de prestation enregistrée à " + DateHeurePtg.ToShortTimeString() + " pour " + aidant + " chez " + aide, "OK");
                                            // AffacteDebut true opens FormActesARealiser for the
                                            // scanned client code; otherwise the home page is
                                            // shown.
                                            if (tc.AffacteDebut == true)
                                            {
                                                device.NewTag -= HandleNewTag;
                                                device.TagConnected -= device_TagConnected;
                                                device.TagDisconnected -= device_TagDisconnected;
                                                ViewModelActesARealiser viewModel = new ViewModelActesARealiser();
                                                Application.Current.MainPage = new FormActesARealiser(viewModel, editedText.Trim());
                                            }
                                            else
                                            {
                                                device.NewTag -= HandleNewTag;
                                                device.TagConnected -= device_TagConnected;
                                                device.TagDisconnected -= device_TagDisconnected;
                                                ViewModelHome viewModel = new ViewModelHome();
                                                Application.Current.MainPage = new FormHome(viewModel);
                                            }

                                        });

                                        // Runs the slow steps off the main thread in a fixed
                                        // order: optional end reminder, GPS position, insert of
                                        // the "D" record, clock check, then doselectrefresh. The
                                        // insert comes before the network calls, so a failed NTP
                                        // request or refresh does not lose the record.
                                        await Task.Run(async () =>
                                        {

                                            device.NewTag -= HandleNewTag;
                                            device.TagConnected -= device_TagConnected;
                                            device.TagDisconnected -= device_TagDisconnected;


                                            // A reminder before the end is scheduled only when
                                            // FinUniquement is false and DelaiFinInter is
                                            // positive. If the plan lookup throws, or returns null
                                            // so that reading DureePrest throws, the empty catch
                                            // leaves the visit without a reminder.
                                            if (tc.FinUniquement == false)
                                            {
                                                try
                                                {
                                                    if (tc.DelaiFinInter > 0)
                                                    {
                                                        // Worked example: DureePrest 60 and DelaiFinInter 10
                                                        // give 60 × 60000 − 600000 = 3,000,000 ms.
                                                        // rappelFinInter then fires 50 minutes after the
                                                        // timer starts, 10 minutes before the planned
                                                        // duration ends.
                                                        int ecart = tc.DelaiFinInter * 60000;
                                                        // Device.StartTimer repeats only while the callback
                                                        // returns true. rappelFinInter() returns false, so the
                                                        // reminder fires once.
                                                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(bd.GetPlanPourInterClient(tc.TempCodeAidant, editedText.Trim(), DateHeurePtg, "D").DureePrest * 60000 - ecart), rappelFinInter);

                                                    }

                                                }
                                                catch (Exception ex)
                                                {

                                                }
                                            }

                                            // Coordinates are the GPS fix when LocalisationGPS is
                                            // non-zero, 999 for both when the lookup throws, and 0
                                            // for both when GPS is off, so a stored record tells
                                            // these three cases apart.
                                            Position position = null;
                                            TELPointage ptg = new TELPointage();
                                            if (tc.LocalisationGPS != 0)
                                            {
                                                try
                                                {
                                                    var locator = CrossGeolocator.Current;
                                                    // DesiredAccuracy is in metres for the Geolocator
                                                    // plugin. 7000 is the timeout passed for a start,
                                                    // while the end paths pass 10000.
                                                    locator.DesiredAccuracy = 50;

                                                    position = await locator.GetPositionAsync(7000);
                                                    ptg.latitude = position.Latitude;

                                                    ptg.longitude = position.Longitude;
                                                }
                                                catch
                                                {
                                                    ptg.latitude = 999;

                                                    ptg.longitude = 999;
                                                }
                                            }
                                            else
                                            {
                                                ptg.latitude = 0;

                                                ptg.longitude = 0;
                                            }

                                            // Plecode gets the client code and Placode the worker
                                            // code, both trimmed. tickdateheure repeats dateheure
                                            // as DateTime ticks, which are 100 ns units counted
                                            // from year 1.
                                            ptg.Plecode = editedText.Trim();
                                            ptg.Placode = tp.PLACode.Trim();
                                            ptg.type = "D";
                                            ptg.dateheure = DateHeurePtg;
                                            ptg.tickdateheure = ptg.dateheure.Ticks;
                                            ptg.envoye = false;
                                            // The row is written through bd.database.Insert before
                                            // the NTP check and the refresh, so it exists locally
                                            // even if both network steps fail.
                                            bd.database.Insert(ptg);

                                            try
                                            {
                                                // Clock check: the phone time must lie within five
                                                // minutes of the NTP time. Example: with the network
                                                // at 10:00, a phone at 10:07 is later than 10:05, so
                                                // an "E" and an "R" message are inserted, while a
                                                // phone at 10:03 passes. A failed NTP request is
                                                // swallowed and no message is written.
                                                var ntpClient = new Yort.Ntp.NtpClient();
                                                var ntpTime = await ntpClient.RequestTimeAsync();
                                                var localtime = ntpTime.ToLocalTime();

                                                if (DateTime.Now.CompareTo(localtime.AddMinutes(5)) > 0 | DateTime.Now.CompareTo(localtime.AddMinutes(-5)) < 0)
                                                {
                                                    // Both messages carry the worker code from the
                                                    // stored record. They differ in type, "E" and "R",
                                                    // in their text, and in the flag passed just before
                                                    // that code.
                                                    bd.insertmessage(System.DateTime.Now, "E", "L'heure du téléphone est décalée: Heure téléphone: " + DateTime.Now + "; Heure réseau: " + localtime, false, 0, false, "", true, ptg.Placode);
                                                    bd.insertmessage(System.DateTime.Now, "R", "L'heure du téléphone est décalée: La Strucure en a été informée.", false, 0, false, "", false, ptg.Placode);
                                                }
                                            }
                                            catch(Exception ex)
                                            {

                                            }




                                            try
                                            {
                                                // doselectrefresh is called with SENPOINTAGE and
                                                // then SENDMESS after the inserts, so the new record
                                                // and any clock messages exist when it runs. Its
                                                // errors are swallowed.
                                                var myservice = new Class1Myservice();
                                                myservice.doselectrefresh("SENPOINTAGE");
                                                myservice.doselectrefresh("SENDMESS");

                                            }
                                            catch (Exception ex)
                                            { }

                                        }
                         );
                                        // Leaves the handler after the background task has
                                        // finished; the page change was already posted.
                                        return;
                                    }
                                    else
                                    {
                                        device.NewTag -= HandleNewTag;
                                        device.TagConnected -= device_TagConnected;
                                        device.TagDisconnected -= device_TagDisconnected;
                                        ViewModelHome viewModel = new ViewModelHome();
                                        Application.Current.MainPage = new FormHome(viewModel);
                                        return;
                                    }
                                }
                                // A last record "F" means the previous visit ended, so this start
                                // runs the same steps as the confirmed case above without asking.
                                if (lastpoint.type == "F")
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {

                                        TELPLAIDE client;
                                        string aide = "";
                                        try { client = bd.cherchePlaide(editedText.Trim()); aide = client.PLENomPrenom; } catch { aide = editedText.Trim(); }
                                        this.DisplayAlert("Enregistrement", "Début de prestation enregistrée à " + DateHeurePtg.ToShortTimeString() + " pour " + aidant + " chez " + aide, "OK");
                                        if (tc.AffacteDebut == true)
                                        {
                                            device.NewTag -= HandleNewTag;
                                            device.TagConnected -= device_TagConnected;
                                            device.TagDisconnected -= device_TagDisconnected;
                                            ViewModelActesARealiser viewModel = new ViewModelActesARealiser();
                                            Application.Current.MainPage = new FormActesARealiser(viewModel, editedText.Trim());
                                        }
                                        else
                                        {
                                            device.NewTag -= HandleNewTag;
                                            device.TagConnected -= device_TagConnected;
                                            device.TagDisconnected -= device_TagDisconnected;
                                            ViewModelHome viewModel = new ViewModelHome();
                                            Application.Current.MainPage = new FormHome(viewModel);
                                        }

                                    });

                                    // Same background sequence as after a confirmed second start:
                                    // reminder, GPS with a 7000 timeout, "D" record, clock check,
                                    // refresh.
                                    await Task.Run(async () =>
                                    {

                                        device.NewTag -= HandleNewTag;
                                        device.TagConnected -= device_TagConnected;
                                        device.TagDisconnected -= device_TagDisconnected;


                                        if (tc.FinUniquement == false)
                                        {
                                            try
                                            {
                                                if (tc.DelaiFinInter > 0)
                                                {
                                                    int ecart = tc.DelaiFinInter * 60000;
                                                    // The plan for this reminder is looked up with the
                                                    // worker code, the trimmed client code, the scan
                                                    // time and "D". The delay is DureePrest minutes less
                                                    // DelaiFinInter minutes, converted to milliseconds.
                                                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(bd.GetPlanPourInterClient(tc.TempCodeAidant, editedText.Trim(), DateHeurePtg, "D").DureePrest * 60000 - ecart), rappelFinInter);

                                                }

                                            }
                                            catch (Exception ex)
                                            {

                                            }
                                        }

                                        Position position = null;
                                        TELPointage ptg = new TELPointage();
                                        if (tc.LocalisationGPS != 0)
                                        {
                                            try
                                            {
                                                var locator = CrossGeolocator.Current;
                                                locator.DesiredAccuracy = 50;

                                                // Waiting for the position delays the insert below
                                                // by up to the timeout, but the record still carries
                                                // the scan time held in DateHeurePtg.
                                                position = await locator.GetPositionAsync(7000);
                                                ptg.latitude = position.Latitude;

                                                ptg.longitude = position.Longitude;
                                            }
                                            catch
                                            {
                                                ptg.latitude = 999;

                                                ptg.longitude = 999;
                                            }
                                        }
                                        else
                                        {
                                            ptg.latitude = 0;

                                            ptg.longitude = 0;
                                        }

                                        ptg.Plecode = editedText.Trim();
                                        ptg.Placode = tp.PLACode.Trim();
                                        ptg.type = "D";
                                        ptg.dateheure = DateHeurePtg;
                                        ptg.tickdateheure = ptg.dateheure.Ticks;

                                        ptg.envoye = false;
                                        // The insert precedes the network steps here as well, so
                                        // the start is kept when NTP or the refresh fails.
                                        bd.database.Insert(ptg);

                                        try
                                        {
                                            var ntpClient = new Yort.Ntp.NtpClient();
                                            var ntpTime = await ntpClient.RequestTimeAsync();
                                            var localtime = ntpTime.ToLocalTime();

                                            // A phone clock more than five minutes ahead or more
                                            // than five minutes behind writes both messages. A
                                            // difference of exactly five minutes does not, since
                                            // both comparisons are strict.
                                            if (DateTime.Now.CompareTo(localtime.AddMinutes(5)) > 0 | DateTime.Now.CompareTo(localtime.AddMinutes(-5)) < 0)
                                            {
                                                bd.insertmessage(System.DateTime.Now, "E", "L'heure du téléphone est décalée: Heure téléphone: " + DateTime.Now + "; Heure réseau: " + localtime, false, 0, false, "", true, ptg.Placode);
                                                bd.insertmessage(System.DateTime.Now, "R", "L'heure du téléphone est décalée: La Strucure en a été informée.", false, 0, false, "", false, ptg.Placode);
                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }




                                        try
                                        {
                                            var myservice = new Class1Myservice();
                                            myservice.doselectrefresh("SENPOINTAGE");
                                            myservice.doselectrefresh("SENDMESS");

                                        }
                                        catch (Exception ex)
                                        { }

                                    }
                    );
                                    // Returns once the background work is done.
                                    return;
                                }
                            }
                            else
                            {

                                // With no stored record for this worker, the start is recorded at
                                // once, as after an end.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {

                                    TELPLAIDE client;
                                    string aide = "";
                                    try { client = bd.cherchePlaide(editedText.Trim()); aide = client.PLENomPrenom; } catch { aide = editedText.Trim(); }
                                    this.DisplayAlert("Enregistrement", "Début de prestation enregistrée à " + DateHeurePtg.ToShortTimeString() + " pour " + aidant + " chez " + aide, "OK");
                                    if (tc.AffacteDebut == true)
                                    {
                                        device.NewTag -= HandleNewTag;
                                        device.TagConnected -= device_TagConnected;
                                        device.TagDisconnected -= device_TagDisconnected;
                                        ViewModelActesARealiser viewModel = new ViewModelActesARealiser();
                                        Application.Current.MainPage = new FormActesARealiser(viewModel, editedText.Trim());
                                    }
                                    else
                                    {
                                        device.NewTag -= HandleNewTag;
                                        device.TagConnected -= device_TagConnected;
                                        device.TagDisconnected -= device_TagDisconnected;
                                        ViewModelHome viewModel = new ViewModelHome();
                                        Application.Current.MainPage = new FormHome(viewModel);
                                    }

                                });




                                // Background sequence for a start with no previous record, in the
                                // same order as the two cases above. A change to how starts are
                                // stored has to be made in all three copies in this branch.
                                await Task.Run(async () =>
                                {
                                    device.NewTag -= HandleNewTag;
                                    device.TagConnected -= device_TagConnected;
                                    device.TagDisconnected -= device_TagDisconnected;


                                    if (tc.FinUniquement == false)
                                    {
                                        try
                                        {
                                            if (tc.DelaiFinInter > 0)
                                            {
                                                int ecart = tc.DelaiFinInter * 60000;
                                                // Each start that reaches this point schedules its
                                                // own one-shot timer on rappelFinInter. That is an
                                                // instance method, so the timer keeps this page
                                                // referenced until it fires.
                                                Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(bd.GetPlanPourInterClient(tc.TempCodeAidant, editedText.Trim(), DateHeurePtg, "D").DureePrest * 60000 - ecart), rappelFinInter);

                                            }

                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                    }

                                    Position position = null;
                                    TELPointage ptg = new TELPointage();
                                    if (tc.LocalisationGPS != 0)
                                    {
                                        try
                                        {
                                            var locator = CrossGeolocator.Current;
                                            locator.DesiredAccuracy = 50;

                                            // Any exception from the position lookup, whatever its
                                            // cause, leads to 999 in both coordinates.
                                            position = await locator.GetPositionAsync(7000);
                                            ptg.latitude = position.Latitude;

                                            ptg.longitude = position.Longitude;
                                        }
                                        catch
                                        {
                                            ptg.latitude = 999;

                                            ptg.longitude = 999;
                                        }
                                    }
                                    else
                                    {
                                        ptg.latitude = 0;

                                        ptg.longitude = 0;
                                    }

                                    ptg.Plecode = editedText.Trim();
                                    ptg.Placode = tp.PLACode.Trim();
                                    ptg.type = "D";
                                    ptg.dateheure = DateHeurePtg;
                                    ptg.tickdateheure = ptg.dateheure.Ticks;
                                    ptg.envoye = false;
                                    bd.database.Insert(ptg);

                                    try
                                    {
                                        var ntpClient = new Yort.Ntp.NtpClient();
                                        var ntpTime = await ntpClient.RequestTimeAsync();
                                        var localtime = ntpTime.ToLocalTime();

                                        if (System.DateTime.Now.CompareTo(localtime.AddMinutes(5)) > 0 | System.DateTime.Now.CompareTo(localtime.AddMinutes(-5)) < 0)
                                        {
                                            bd.insertmessage(System.DateTime.Now, "E", "L'heure du téléphone est décalée: Heure téléphone: " + DateTime.Now + "; Heure réseau: " + localtime, false, 0, false, "", true, ptg.Placode);
                                            bd.insertmessage(System.DateTime.Now, "R", "L'heure du téléphone est décalée: La Strucure en a été informée.", false, 0, false, "", false, ptg.Placode);
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }






                                    // The refresh runs last, after the "D" record and any clock
                                    // messages are stored.
                                    try
                                    {
                                        var myservice = new Class1Myservice();
                                        myservice.doselectrefresh("SENPOINTAGE");
                                        myservice.doselectrefresh("SENDMESS");

                                    }
                                    catch (Exception ex)
                                    { }

                                }
                );

                            }

                        }
                        catch
                        {
                        }
                    }
                    else
                    //Fin
                    {
                        // End mode: the names are looked up first with fallbacks, so the final
                        // alert shows a code in place of a name when a lookup fails.
                        try
                        {
                            TELPLAIDANT salarie;
                            string aidant = "";
                            // A failed worker lookup, or a null result, falls back to
                            // TempCodeAidant as the shown name.
                            try { salarie = bd.getAidantByPlacode(tc.TempCodeAidant); aidant = salarie.PLANomPrenom; } catch { aidant = tc.TempCodeAidant; }
                            TELPLAIDE client;
                            string aide = "";
                            // As in the start branch, a failed client lookup shows the trimmed
                            // client code instead of the name.
                            try { client = bd.cherchePlaide(editedText.Trim()); aide = client.PLENomPrenom; } catch { aide = editedText.Trim(); }


                            // End mode cases: a last record "F" asks for confirmation, while any
                            // other last record, or none, goes straight on.
                            if (lastpoint != null)
                            {
                                if (lastpoint.type == "F")
                                {
                                    // The previous record is already an end, so the start of this
                                    // visit was never scanned. The worker confirms whether to go
                                    // on anyway. Both answers leave the page, so a scan while the
                                    // prompt is open is ignored.
                                    device.NewTag -= HandleNewTag;
                                    var result = await this.DisplayAlert("Information", "Vous avez oublié d'enregistrer le début de l'intervention, voulez-vous continuer?", "Oui", "Non");
                                    // Oui continues as a normal end, while Non returns home
                                    // without storing an end record.
                                    if (result == true)
                                    {
                                        // ViewModelActes gets the untrimmed client code and the
                                        // current time, while the modal pages below receive the
                                        // trimmed code.
                                        ViewModelActes viewModel = new ViewModelActes(editedText, DateTime.Now);
                                        device.NewTag -= HandleNewTag;
                                        device.TagConnected -= device_TagConnected;
                                        device.TagDisconnected -= device_TagDisconnected;
                                        // AffacteFin true hands over to a realisation page,
                                        // FormRealisationAS when Partiel is true and
                                        // FormRealisation otherwise. This method stores no end
                                        // record on that path.
                                        if (tc.AffacteFin == true)
                                        {

                                            if (tc.Partiel == true)
                                            {
                                                await Navigation.PushModalAsync(new FormRealisationAS(viewModel, editedText.Trim()));
                                            }
                                            else
                                            {
                                                await Navigation.PushModalAsync(new FormRealisation(viewModel, editedText.Trim()));
                                            }

                                        }
                                        else
                                        {
                                            // Without AffacteFin the end is shown and recorded
                                            // here: the alert and home page on the main thread,
                                            // then the record in the background.
                                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                            {
                                                device.NewTag -= HandleNewTag;
                                                device.TagConnected -= device_TagConnected;
                                                device.TagDisconnected -= device_TagDisconnected;
                                                this.DisplayAlert("Information", "Fin de prestation enregistrée pour " + aidant + " chez " + aide, "OK");
                                                ViewModelHome vmhome = new ViewModelHome();
                                                Application.Current.MainPage = new FormHome(vmhome);

                                            });

                                            // End background sequence: GPS with 10000 as the
                                            // timeout, insertPTG for an "F" record, clock check,
                                            // refresh.
                                            await Task.Run(async () =>
                                            {
                                                double Lat;
                                                double Long;

                                                if (tc.LocalisationGPS != 0)
                                                {
                                                    try
                                                    {
                                                        var locator = CrossGeolocator.Current;
                                                        locator.DesiredAccuracy = 50;

                                                        var position = await locator.GetPositionAsync(10000);
                                                        Lat = position.Latitude;

                                                        Long = position.Longitude;
                                                    }
                                                    catch
                                                    {
                                                        Lat = 999;

                                                        Long = 999;
                                                    }
                                                }
                                                else
                                                {
                                                    Lat = 0;

                                                    Long = 0;
                                                }
                                                // insertPTG takes the worker code, client code, type
                                                // "F", scan time, an empty string, false, and the
                                                // coordinates. The start path fills a TELPointage
                                                // here instead, while the end row is passed as
                                                // separate values.
                                                bd.insertPTG(tc.TempCodeAidant.Trim(), editedText.Trim(), "F", DateHeurePtg, "", false, Lat, Long);

                                                try
                                                {
                                                    var ntpClient = new Yort.Ntp.NtpClient();
                                                    var ntpTime = await ntpClient.RequestTimeAsync();
                                                    var localtime = ntpTime.ToLocalTime();

                                                    if (DateTime.Now.CompareTo(localtime.AddMinutes(5)) > 0 | DateTime.Now.CompareTo(localtime.AddMinutes(-5)) < 0)
                                                    {
                                                        // The end-path clock messages use the trimmed
                                                        // TempCodeAidant as the worker code, since no
                                                        // TELPointage object exists on this path.
                                                        bd.insertmessage(System.DateTime.Now, "E", "L'heure du téléphone est décalée: Heure téléphone: " + DateTime.Now + "; Heure réseau: " + localtime, false, 0, false, "", true, tc.TempCodeAidant.Trim());
                                                        bd.insertmessage(System.DateTime.Now, "R", "L'heure du téléphone est décalée: La Strucure en a été informée.", false, 0, false, "", false, tc.TempCodeAidant.Trim());
                                                    }
                                                }
                                                catch(Exception ex)
                                                {

                                                }
                                                try
                                                {
                                                    var myservice = new Class1Myservice();
                                                    myservice.doselectrefresh("SENPOINTAGE");
                                                    myservice.doselectrefresh("SENDMESS");
                                                }
                                                catch (Exception ex)
                                                { }

                                            }
                      );
                                        }
                                        // Returns after the modal page has been pushed or the
                                        // background work has finished.
                                        return;
                                    }
                                    else
                                    {
                                        // Non leads to the home page only, and no end record is
                                        // stored.
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {
                                            device.NewTag -= HandleNewTag;
                                            device.TagConnected -= device_TagConnected;
                                            device.TagDisconnected -= device_TagDisconnected;
                                            ViewModelHome vmhome = new ViewModelHome();
                                            Application.Current.MainPage = new FormHome(vmhome);

                                        });
                                        // Only SENPOINTAGE is passed here; this path writes no
                                        // clock messages.
                                        await Task.Run(() =>
                                        {
                                            try
                                            {
                                                var myservice = new Class1Myservice();
                                                myservice.doselectrefresh("SENPOINTAGE");

                                            }
                                            catch (Exception ex)
                                            { }
                                        }
                     );
                                        return;


                                    }
                                }
                                else
                                {
                                    // A last record other than "F", for example "D", lets the end
                                    // proceed without a prompt.
                                    ViewModelActes viewModel = new ViewModelActes(editedText, DateTime.Now);
                                    device.NewTag -= HandleNewTag;
                                    device.TagConnected -= device_TagConnected;
                                    device.TagDisconnected -= device_TagDisconnected;
                                    if (tc.AffacteFin == true)
                                    {

                                        if (tc.Partiel == true)
                                        {
                                            await Navigation.PushModalAsync(new FormRealisationAS(viewModel, editedText.Trim()));
                                        }
                                        else
                                        {
                                            await Navigation.PushModalAsync(new FormRealisation(viewModel, editedText.Trim()));
                                        }
                                        // The modal page takes over, so no end record or home page
                                        // is produced here.
                                        return;

                                    }
                                }
                                // Reached when AffacteFin is false: the end alert and the home
                                // page are posted to the main thread.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    device.NewTag -= HandleNewTag;
                                    device.TagConnected -= device_TagConnected;
                                    device.TagDisconnected -= device_TagDisconnected;
                                    this.DisplayAlert("Information", "Fin de prestation enregistrée pour " + aidant + " chez " + aide, "OK");
                                    ViewModelHome vmhome = new ViewModelHome();
                                    Application.Current.MainPage = new FormHome(vmhome);

                                });

                                // Stores the "F" row with its position, then checks the clock and
                                // refreshes, in the same order as the confirmed end above.
                                await Task.Run(async () =>
                                {
                                    double Lat;
                                    double Long;

                                    if (tc.LocalisationGPS != 0)
                                    {
                                        try
                                        {
                                            var locator = CrossGeolocator.Current;
                                            locator.DesiredAccuracy = 50;
                                            // Ends wait up to 10000 for the fix, against 7000 on
                                            // starts.
                                            var position = await locator.GetPositionAsync(10000);
                                            Lat = position.Latitude;
                                            Long = position.Longitude;
                                        }
                                        catch
                                        {
                                            Lat = 999;

                                            Long = 999;
                                        }
                                    }
                                    else
                                    {
                                        Lat = 0;

                                        Long = 0;
                                    }
                                    bd.insertPTG(tc.TempCodeAidant.Trim(), editedText.Trim(), "F", DateHeurePtg, "", false, Lat, Long);

                                    try
                                    {
                                        var ntpClient = new Yort.Ntp.NtpClient();
                                        var ntpTime = await ntpClient.RequestTimeAsync();
                                        var localtime = ntpTime.ToLocalTime();

                                        if (System.DateTime.Now.CompareTo(localtime.AddMinutes(5)) > 0 | System.DateTime.Now.CompareTo(localtime.AddMinutes(-5)) < 0)
                                        {
                                            bd.insertmessage(System.DateTime.Now, "E", "L'heure du téléphone est décalée: Heure téléphone: " + DateTime.Now + "; Heure réseau: " + localtime, false, 0, false, "", true, tc.TempCodeAidant.Trim());
                                            bd.insertmessage(System.DateTime.Now, "R", "L'heure du téléphone est décalée: La Strucure en a été informée.", false, 0, false, "", false, tc.TempCodeAidant.Trim());
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                    try
                                    {
                                        var myservice = new Class1Myservice();
                                        myservice.doselectrefresh("SENPOINTAGE");
                                        myservice.doselectrefresh("SENDMESS");
                                    }
                                    catch (Exception ex)
                                    { }

                                }
                    );

                            }
                            else
                            {
                                // With no stored record for this worker, the end is handled the
                                // same way as after a start, without a prompt.
                                ViewModelActes viewModel = new ViewModelActes(editedText, DateTime.Now);
                                device.NewTag -= HandleNewTag;
                                device.TagConnected -= device_TagConnected;
                                device.TagDisconnected -= device_TagDisconnected;
                                if (tc.AffacteFin == true)
                                {

                                    if (tc.Partiel == true)
                                    {
                                        await Navigation.PushModalAsync(new FormRealisationAS(viewModel, editedText.Trim()));
                                    }
                                    else
                                    {
                                        await Navigation.PushModalAsync(new FormRealisation(viewModel, editedText.Trim()));
                                    }
                                    // Returns right after the modal push, so nothing below runs on
                                    // this path.
                                    return;

                                }


                                // The home page and alert are posted to the main thread before the
                                // record is written in the background.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    device.NewTag -= HandleNewTag;
                                    device.TagConnected -= device_TagConnected;
                                    device.TagDisconnected -= device_TagDisconnected;
                                    this.DisplayAlert("Information", "Fin de prestation enregistrée pour " + aidant + " chez " + aide, "OK");
                                    ViewModelHome vmhome = new ViewModelHome();
                                    Application.Current.MainPage = new FormHome(vmhome);

                                });

                                // Last of three copies of the end sequence in this branch; a
                                // change to how ends are stored has to be made in each of them.
                                await Task.Run(async () =>
                                {
                                    double Lat;
                                    double Long;

                                    if (tc.LocalisationGPS != 0)
                                    {
                                        try
                                        {
                                            var locator = CrossGeolocator.Current;
                                            locator.DesiredAccuracy = 50;

                                            var position = await locator.GetPositionAsync(10000);
                                            Lat = position.Latitude;

                                            Long = position.Longitude;
                                        }
                                        catch
                                        {
                                            Lat = 999;

                                            Long = 999;
                                        }
                                    }
                                    else
                                    {
                                        Lat = 0;

                                        Long = 0;
                                    }
                                    bd.insertPTG(tc.TempCodeAidant.Trim(), editedText.Trim(), "F", DateHeurePtg, "", false, Lat, Long);

                                    try
                                    {
                                        var ntpClient = new Yort.Ntp.NtpClient();
                                        var ntpTime = await ntpClient.RequestTimeAsync();
                                        var localtime = ntpTime.ToLocalTime();

                                        if (System.DateTime.Now.CompareTo(localtime.AddMinutes(5)) > 0 | System.DateTime.Now.CompareTo(localtime.AddMinutes(-5)) < 0)
                                        {
                                            bd.insertmessage(System.DateTime.Now, "E", "L'heure du téléphone est décalée: Heure téléphone: " + DateTime.Now + "; Heure réseau: " + localtime, false, 0, false, "", true, tc.TempCodeAidant.Trim());
                                            bd.insertmessage(System.DateTime.Now, "R", "L'heure du téléphone est décalée: La Strucure en a été informée.", false, 0, false, "", false, tc.TempCodeAidant.Trim());
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                    try
                                    {
                                        var myservice = new Class1Myservice();
                                        myservice.doselectrefresh("SENPOINTAGE");
                                        myservice.doselectrefresh("SENDMESS");
                                    }
                                    catch (Exception ex)
                                    { }

                                }
                    );

                            }
                        }
                        catch
                        {
                        }


                    }
                }

            }

        }

        /// <summary>
        /// System.Timers handler: it stops the timer and removes itself before vibrating and
        /// playing petitfininter.mp3, so a timer wired to it signals only once.
        /// </summary>
        private void Time_Elapsed(object sender, ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Stop();
            ((System.Timers.Timer)sender).Elapsed -= Time_Elapsed;
            Plugin.Vibrate.CrossVibrate.Current.Vibration(500);
            var audio = new AudioService();
            audio.PlayMp3File("petitfininter.mp3");
        }

        /// <summary>
        /// Callback for Device.StartTimer. The vibration and the sound are posted to the main
        /// thread, and the method returns before they run.
        /// </summary>
        private bool rappelFinInter()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Plugin.Vibrate.CrossVibrate.Current.Vibration(500);
                var audio = new AudioService();
                audio.PlayMp3File("petitfininter.mp3");
            });
            return false;
        }

    }
}
