/*
 * Collects the strings for an about screen in one call: the telephony device ID, the battery
 * level, the app version and the structure name from the stored `Telws` row. Only the structure
 * lookup is wrapped in a try. A failure there sets `mastruct` to empty, while a failure in the
 * earlier steps propagates to the caller.
 */
using Android.Content;
using Android.Net;
using Android.Telephony;
using System;
using Xamarin.Forms;

namespace DorneVel
{
    public class ViewModelApropos : ViewModelBase
    {
        private string _iMEI;
        private string _bat;
        private string _mastruct;
        private string _version;


        public string IMEI
        {
            get { return _iMEI; }
            set { _iMEI = value; RaisePropertyChanged("IMEI"); }
        }

        public string bat
        {
            get { return _bat; }
            set { _bat = value; RaisePropertyChanged("bat"); }
        }

        public string mastruct
        {
            get { return _mastruct; }
            set { _mastruct = value; RaisePropertyChanged("mastruct"); }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; RaisePropertyChanged("Version"); }
        }

        public void rempliIMEI()
        {
            TelephonyManager _tel = (TelephonyManager)Forms.Context.GetSystemService(Context.TelephonyService);
            // Reads `DeviceId` from Android's `TelephonyManager`, obtained through the Forms
            // context.
            IMEI = "IMEI: "+ _tel.DeviceId;
            var battery = new XLabs.Platform.Device.Battery();
            // `TrimEnd` removes trailing whitespace from the level text before the percent sign is
            // added.
            bat = "Niveau batterie :"+ battery.Level.ToString().TrimEnd()+"%";
            string p = Android.App.Application.Context.PackageManager.
                GetPackageInfo("DorneVel.Droid", 0).VersionName.ToString();
            // The package's `VersionName` is appended after a fixed `"3."`. Example: `"2.1"`
            // becomes `"Version  :   3.2.1"`.
            this.Version = "Version  :   3." + p;
            try
            {
                ClassDataBD data = new ClassDataBD();
                Telws telws = data.gettelws();
                // With no `Telws` row, `mastruct` keeps whatever value it had before.
                if (telws != null)
                {
                    this.mastruct = telws.NomStruct;
                }
            }
            catch (Exception ex)
            {
                this.mastruct = "";
            }
        }

    }
}
