/*
 * Popup that asks for a code which changes every hour. A matching code starts the native activity
 * through NativePages; otherwise an error is shown. Closing by button or by tapping the background
 * pops every popup, and the hardware back key is ignored.
 */
using DorneVel.Droid;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    public partial class FormMdpIntune : PopupPage
    {
        Entry _entre;
        public Entry entre { get; set; }
        public FormMdpIntune()
        {
            InitializeComponent();
            entre = PasswordEntry;
        }

        void Valide(object sender, EventArgs e)
        {
            // A null entry counts as empty, which never matches the four-character code.
            var curMdp = entre.Text??"";
            // The expected code is the two-digit day followed by the two-digit hour, reversed, so
            // on the 5th at 14:xx "0514" becomes "4150".
            string MotP = Reverse(DateTime.Now.Date.Day.ToString().PadLeft(2, '0').Trim() + "" + DateTime.Now.Hour.ToString().PadLeft(2, '0').Trim());
            if (curMdp == MotP)
            {
                try
                {
                    // Any failure to start the native page is reported as the company portal not
                    // being detected.
                    new NativePages().StartAc();
                }
                catch
                {
                    DisplayAlert("Erreur", "Portail d'entreprise non détecté", "OK");
                }
                
            }
            else
            {
                
                DisplayAlert("Erreur", "Mot de passe incorrect", "Retour");
            }

        }

        void Close(object sender, EventArgs e)
        {
           CloseAllPopup();

        }



        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            
            CloseAllPopup();
            // The popups are already being closed by CloseAllPopup, so the page's default close is
            // not also requested.
            return false;
        }

        private async void CloseAllPopup()
        {
            await Navigation.PopAllPopupAsync();
        }



        protected override bool OnBackButtonPressed()
        {

            // Return true if you don't want to go back.

            return true;
        }


        public static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
    }
}
