/*
 * Fills a client sheet's display strings for an aide code. `rempliinfo` reads access directions
 * and key code from `TELPLAIDEACCESS`, and `rempliinfoCompl` reads technical notes and the two
 * timestamps from `TELPLAIDEINFO`. `chercheInfoCompl` instead calls the web service at the URL
 * stored in `Telws`, passing the structure code and device ID. Every method catches all exceptions
 * silently, so a missing row or failed call ends the method and keeps the values set before it.
 */
using System;

namespace DorneVel
{
    public class ViewModelFicheM : ViewModelBase
    {
        private string _infoAcces;
        private string _adresse;
        private string _infoCompl;
        private string _dateSynchro;
        private string _dateMAJ;

        public string InfoAcces
        {
            get { return _infoAcces; }
            set { _infoAcces = value; RaisePropertyChanged("InfoAcces"); }
        }

        public string Adresse
        {
            get { return _adresse; }
            set { _adresse = value; RaisePropertyChanged("Adresse"); }
        }

        public string InfoCompl
        {
            get { return _infoCompl; }
            set { _infoCompl = value; RaisePropertyChanged("InfoCompl"); }
        }

        public string DateSynchro
        {
            get { return _dateSynchro; }
            set { _dateSynchro = value; RaisePropertyChanged("DateSynchro"); }
        }

        public string DateMAJ
        {
            get { return _dateMAJ; }
            set { _dateMAJ = value; RaisePropertyChanged("DateMAJ"); }

        }



        public void rempliinfo(string codeaide)
        {
            try
            {
                ClassDataBD data = new ClassDataBD();
                TELPLAIDEACCESS acces = data.gettelplaideaccess(codeaide);
                // A missing row throws here and is caught, so neither property changes.
                Adresse = acces.FMindications;
                InfoAcces = acces.FMclescode;
            }
            catch
            {

            }
        }
        public void rempliinfoCompl(string codeaide)
        {
            try
            {
                ClassDataBD data = new ClassDataBD();
                TELPLAIDEINFO acces = data.gettelplaideInfo(codeaide);
                InfoCompl = acces.FMinfotech;
                // The `DateTime` values are concatenated with their default, culture-dependent
                // `ToString` format.
                DateSynchro = "Derniere synchro: " + acces.FMsynchro;
                DateMAJ = "Dernière MAJ de la fiche: " + acces.FMdateMAJ;
            }
            catch
            {

            }
        }
        public void chercheInfoCompl(string codeaide)
        {
            try
            {
                ClassDataBD data = new ClassDataBD();
                Telws telws = data.gettelws();
                DorneVel.Droid.weblorralio.Service1 ws = new DorneVel.Droid.weblorralio.Service1();
                // The service URL comes from the stored row rather than the proxy's built-in
                // default.
                ws.Url = telws.WebService;
                // The device ID is read the same way as in `ViewModelApropos` and identifies this
                // phone to the service.
                string numserieTel = ((Android.Telephony.TelephonyManager)Xamarin.Forms.Forms.Context.GetSystemService(Android.Content.Context.TelephonyService)).DeviceId.ToString();
                if (telws != null)
                {
                    DorneVel.Droid.Class1Myservice myservice = new DorneVel.Droid.Class1Myservice();
                    // Gets the open `ClassDataBD`, the configured proxy, the trimmed structure
                    // code, the device ID, an empty string and the aide code. The properties here
                    // are not refreshed; `rempliinfoCompl` has to be called afterwards to show any
                    // new data.
                    myservice.docgetfichetech(data, ws, telws.codestruct.TrimEnd(), numserieTel, "", codeaide);
                }
            }
            catch
            {

            }
        }

    }
}
