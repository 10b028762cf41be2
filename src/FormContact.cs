/*
 * Shows one contact's name and up to two phone numbers, using the page itself as binding context.
 * A number's button is visible only when the number is neither null nor empty. GIvisible is true
 * only when the config's DetailClient equals 1. Tapping a number dials it through the platform
 * IPhoneCall service. The info button opens the contact's planning information in a modal page.
 */
using System;

using Xamarin.Forms;

namespace DorneVel
{
    public partial class FormContact : ContentPage
    {
        string _nomPrenom, _numTel1, _numTel2;
        bool _visible1, _visible2,_gIvisible;
        /// <summary>
        /// Kept so inf_Click can read the contact's Plecode and name later.
        /// </summary>
        public TELCONTACT tempcon;

        /// <summary>
        /// These setters raise no change notification, so all values are set before BindingContext
        /// is assigned at the end of the constructor.
        /// </summary>
        public string NomPrenom
        {
            get { return _nomPrenom; }
            set { _nomPrenom = value; }

        }
        public string NumTel1
        {
            get { return _numTel1; }
            set { _numTel1 = value; }
        }
        public string NumTel2
        {
            get { return _numTel2; }
            set { _numTel2 = value; }
        }
        public bool Visible1
        {
            get { return _visible1; }
            set { _visible1 = value; }
        }
        public bool Visible2
        {
            get { return _visible2; }
            set { _visible2 = value; }
        }
        public bool GIvisible
        {
            get { return _gIvisible; }
            set { _gIvisible = value; }
        }
        public FormContact(TELCONTACT contact)
        {
            InitializeComponent();
            tempcon = contact;
            NomPrenom = contact.NomPrenomContact;
            NumTel1 = contact.Telephone1;
            NumTel2 = contact.Telephone2;
            if (NumTel1 == null || NumTel1 == "")
            { Visible1 = false; }
            else { Visible1 = true; }

            if (NumTel2 == null || NumTel2 == "")
            { Visible2 = false; }
            else { Visible2 = true; }
            ClassDataBD mybd = new ClassDataBD();
            TelConfig telconfig = mybd.GetTelConfig();
            if (telconfig.DetailClient == 1) { GIvisible = true; } else { GIvisible = false; }

            this.BindingContext = this;
        }

        public void Tel_Click(object sender, EventArgs e)
        { 
                // The button's Text is dialled as it stands, so the button must display the phone
                // number itself.
                DependencyService.Get<IPhoneCall>().MakeQuickCall(((Button)sender).Text);
            
        }

        public void inf_Click(object sender, EventArgs e)

        {
            ViewModelInfoPlanning vm = new ViewModelInfoPlanning();
            vm.IdAide = tempcon.Plecode;
            vm.IdNomPreAide = tempcon.NomPrenomContact;
            Navigation.PushModalAsync(new FormInfoPlanning(vm));


        }


    }
}
