/*
 * Home screen labels and alerts. `RempliNomAidant` picks the active aidant code from the config,
 * using the temporary code or else the permanent one, and shows that aidant's name. `RempliNbMsg`
 * and `RempliNbModifPlan` read saved notification counts by type and compare them with the count
 * kept from their previous call. Only a rise relabels the button, vibrates for 1000 ms and plays a
 * sound, so repeated calls alert once per new notification. `rempliNbPtgNonEnvoyes` shows the
 * unsent clock-event count.
 */
using Android.Runtime;
using DorneVel.Droid;
using Plugin.Vibrate;
using System;

namespace DorneVel
{
    public class ViewModelHome : ViewModelBase
    {
        private string _placode;
        private string _nbPtgNonEnvoyes;
        private bool _ptgvisible;
        private string _nbMsg;
        private string _nomAidant;
        private string _heure;
        private string _nbPlan;
        private int _previousNbMsg;
        private int _previousPlan;

        public string Placode
        {
            get { return _placode; }
            set { _placode = value; RaisePropertyChanged("Placode"); }
        }

        public string NbPtgNonEnvoyes
        {
            get { return _nbPtgNonEnvoyes; }
            set { _nbPtgNonEnvoyes = value; RaisePropertyChanged("NbPtgNonEnvoyes"); }
        }

        public bool ptgvisible
        {
            get { return _ptgvisible; }
            set { _ptgvisible = value; RaisePropertyChanged("ptgvisible"); }
        }

        public string NbMsg
        {
            get { return _nbMsg; }
            set { _nbMsg = value; RaisePropertyChanged("NbMsg"); }
        }

        public string NomAidant
        {
            get { return _nomAidant; }
            set { _nomAidant = value; RaisePropertyChanged("NomAidant"); }
        }

        public string Heure
        {
            get { return _heure; }
            set { _heure = value; RaisePropertyChanged("Heure"); }
        }

        public string NbPlan
        {
            get { return _nbPlan; }
            set { _nbPlan = value; RaisePropertyChanged("NbPlan"); }
        }

        public void RempliNomAidant()
        {
            try
            {
                ClassDataBD data = new ClassDataBD();
                var config = data.GetTelConfig();
                Placode = config.TempCodeAidant;
                // Only an empty string triggers the fallback; a null `TempCodeAidant` is used as
                // it is.
                if (Placode == "")
                {
                    Placode = config.CodeAidant;
                    // Writes the permanent code into the temporary field, so later calls find it
                    // set.
                    data.updateTempCodeAidant(config.CodeAidant);//on raffecte le tempcodeaidant
                }


                var ChercheAidant = data.getAidantByPlacode(Placode);
                NomAidant = ChercheAidant.PLANomPrenom;

            }
            catch (Exception ex)
            {
                // Any failure, such as no config row or no aidant for the code, shows this label
                // instead of a name.
                NomAidant = "REDEMARRAGE REQUIS";
            }
        }

        public int PreviousNbMsg
        {
            get { return _previousNbMsg; }
            set { _previousNbMsg = value; RaisePropertyChanged("PreviousNbMsg"); }
        }

        public int PreviousPlan
        {
            get { return _previousPlan; }
            set { _previousPlan = value; RaisePropertyChanged("PreviousPlan"); }
        }

        public void RempliNbMsg()
        {
            try
            {
                ClassDataBD data = new ClassDataBD();
                var notif = data.GetSaveNotification("message");
                if (notif == null)
                {
                    NbMsg = "Messagerie";
                }

                else
                {
                    // A zero count resets the label to plain text.
                    if (notif.nbNotif == 0)
                    {
                        NbMsg = "Messagerie";

                    }
                    else//on a des nouvelles notif
                    {

                        // Example: previous 2, saved 3 gives `"Messagerie (3)"` plus vibration and
                        // sound. Previous 3, saved 3 changes nothing. Previous 5, saved 3 also
                        // changes nothing, so the label keeps `"(5)"`.
                        if (PreviousNbMsg < notif.nbNotif)
                        {
                            NbMsg = "Messagerie (" + notif.nbNotif.ToString() + ")";

                            CrossVibrate.Current.Vibration(1000);
                            var _audioService = new AudioService();
                            _audioService.PlayMp3File("message.mp3");

                        }
                    }
                }
                // With no saved row the count starts again from 0.
                try
                {
                    // Updated on every call whatever the branch, so the alert fires once per rise
                    // and not on each refresh.
                    PreviousNbMsg = notif?.nbNotif ?? 0;
                }
                catch { }
            }
            catch (Exception ex)
            {
            }
        }


        public void rempliNbPtgNonEnvoyes()
        {
            // Unlike the other methods there is no try here, so database errors reach the caller.
            ClassDataBD data = new ClassDataBD();
            int nbptg = data.getPtgNonEnvoyes();
            if (nbptg != 0)
            {
                // Example: 2 gives `"2 pointage(s) non transmis"`. A count of 0 only hides the
                // label and leaves the text as it was.
                NbPtgNonEnvoyes = nbptg.ToString() + " pointage(s) non transmis";

                ptgvisible = true;
            }

            else
                ptgvisible = false;

        }

        public void RempliNbModifPlan()
        {
            try
            {
                ClassDataBD data = new ClassDataBD();
                SaveNotifications notif = data.GetSaveNotification("planning");
                if (notif == null)
                {
                    NbPlan = "Planning";
                }
                else
                {
                    int nbnotif = notif.nbNotif;
                    if (nbnotif == 0)
                    {
                        NbPlan = "Planning";
                    }
                    else//on a des nouvelles notif
                    {
                        // Same rule as messages. Example: previous 0, saved 1 gives `"Planning
                        // (1)"`, vibration and `notif.mp3`.
                        if (PreviousPlan < notif.nbNotif)//si nb notif précédent est inférieur alors on a une nouvelle notif
                        {

                            NbPlan = "Planning (" + nbnotif.ToString() + ")";
                            CrossVibrate.Current.Vibration(1000);
                            var _audioService = new AudioService();
                            _audioService.PlayMp3File("notif.mp3");
                        }
                    }
                }
                // With no saved row the count starts again from 0.
                try
                {
                    // Kept after every read so the next call compares against this count. A
                    // missing row resets it to 0.
                    PreviousPlan = notif?.nbNotif ?? 0;
                }
                catch { }
            }
            catch { }

        }

    }
}
