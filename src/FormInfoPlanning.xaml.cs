/*
 * Shows the details of one planned visit for a helped person and offers a route and a linked-sheet
 * action. The first constructor is used when the caller already has the person's display name,
 * start time and date. It takes the id from the first word of the name, loads the address, looks
 * up the planning and its acts, and sets GIvisible to true. The second constructor relies on
 * IdAide already being set on the view model. It rebuilds the address and names from the stored
 * record and sets GIvisible to false. Both bind the shared view model only after filling it.
 */
using DorneVel.Droid;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    public partial class FormInfoPlanning : ContentPage
    {
        ViewModelInfoPlanning _viewmodel;
        public FormInfoPlanning(ViewModelInfoPlanning vm,string nompreAide, string HDeb, int dureeInter,DateTime dated) 
        {
            InitializeComponent();
            _viewmodel = vm;
            vm.GIvisible = true;
            _viewmodel.Horaires = HDeb;
            // nompreAide must start with the id followed by a space, so "123 Dupont Marie" gives
            // IdAide "123"; a name with no space makes the whole string the id.
            string[] mots = nompreAide.Split(' ');
            _viewmodel.IdAide = mots[0];
            _viewmodel.IdNomPreAide = nompreAide;
            ClassDataBD monbd1 = new ClassDataBD();
            TELPLAIDE leplaide = monbd1.cherchePlaide(_viewmodel.IdAide); //on recup l'aide
            _viewmodel.Adresse = leplaide.PleAd1 + " " + leplaide.PleCP + " " + leplaide.PleVill;
            string MyPlanCode = monbd1.GetTelConfig().TempCodeAidant;
            // The planning is looked up from the aide code stored in the local config, the
            // person's id and the visit date.
            _viewmodel.RempliIDPlan(MyPlanCode, _viewmodel.IdAide, dated); //on recup le Id du planning
            _viewmodel.RempliActes(); //on recup les actes du planning
            BindingContext = _viewmodel;
        }

        public FormInfoPlanning(ViewModelInfoPlanning vm)
        {
            InitializeComponent();
            _viewmodel = vm;
            vm.GIvisible = false;
            ClassDataBD monbd1 = new ClassDataBD();
            try
            {
                // If the lookup or any field access throws, the catch runs the back-button
                // handler, and the binding below still happens with whatever was already set.
                TELPLAIDE leplaide = monbd1.cherchePlaide(_viewmodel.IdAide); //on recup l'aide
                _viewmodel.Adresse = leplaide.PleAd1 + " " + leplaide.PleCP + " " + leplaide.PleVill;
                string nomprenom =  leplaide.PLENomPrenom;
                // Same rule as the first constructor: IdAide becomes the first space-separated
                // word of the stored full name.
                string[] mots = nomprenom.Split(' ');
                _viewmodel.IdAide        = mots[0];
                _viewmodel.IdNomPreAide = nomprenom;
                string MyPlanCode = monbd1.GetTelConfig().TempCodeAidant;
            }catch (Exception ex) {
                OnBackButtonPressed();
            }
            
            BindingContext = _viewmodel;
        }

        public async void Btn_Iti_Click(object sender, EventArgs e)
        {
            bool isReply = await DisplayAlert("", "Lancer l'itinéraire?", "Oui", "Annuler");
            if (isReply)
            {
                string map = _viewmodel.Adresse;
                // Device.OS picks the maps URI scheme, and any other platform opens nothing.
                switch (Device.OS)
                {
                    case TargetPlatform.iOS:
                        // The address is URL-encoded into the query, so "1 rue X 75000 Paris"
                        // becomes "1+rue+X+75000+Paris".
                        Device.OpenUri(new Uri(string.Format("http://maps.apple.com/?q={0}", WebUtility.UrlEncode(map))));
                        break;
                    case TargetPlatform.Android:
                        Device.OpenUri(new Uri(string.Format("geo:0,0?q={0}", WebUtility.UrlEncode(map))));
                        break;
                    case TargetPlatform.Windows:
                    case TargetPlatform.WinPhone:
                        Device.OpenUri(new Uri(string.Format("bingmaps:?where={0}", Uri.EscapeDataString(map))));
                        break;
                }
            }
        }
        public void Btn_FM_Click(object sender, EventArgs e)//Fiche de liaison////////////////
        {
            ViewModelFicheM vm = new ViewModelFicheM();

            // The push is not awaited, so the handler returns before the modal appears.
            Navigation.PushModalAsync(new FormFicheM(vm, _viewmodel.IdAide));
        }

        public async void itemtapped(object sender, ItemTappedEventArgs e)
        {
            // Each list item is itself a ViewModelInfoPlanning, and its Observations text is
            // shown.
            await DisplayAlert("Observations", ((ViewModelInfoPlanning)e.Item).Observations, "Ok");
        }
    }
}
