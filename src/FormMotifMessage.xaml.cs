/*
 * Lets the user pick a reason, from the list loaded by rempliListeMsg, before a message is sent.
 * Confirming a tapped reason stores the message with the reason text prefixed and the reason ID,
 * triggers the send refresh, and then replaces the app's main page with a new FormHome.
 */
using DorneVel.Droid;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    public partial class FormMotifMessage : ContentPage
    {
        ViewModelRappel _viewmodel;
        string _txtmsg;
        public FormMotifMessage(ViewModelRappel vm, string txtmsg)
        {
            InitializeComponent();
            _txtmsg = txtmsg;
            _viewmodel = vm;
            _viewmodel.rempliListeMsg();
            BindingContext = _viewmodel;
        }
        public async void itemTapped(object sender, ItemTappedEventArgs e)
        {
            bool isReply = await DisplayAlert("Confirmer", "Envoyer le message avec le motif: \"" + ((TELMotifRappel)e.Item).SujetDesc + "\"", "Envoyer", "Annuler");
            if (isReply)
            {
                var mondb = new ClassDataBD();
                TelConfig config = mondb.GetTelConfig();
                // The body becomes "Motif : " plus SujetDesc, a newline, then the typed text; a
                // reason "Retard" and the text "J'arrive" give two lines.
                mondb.insertmessage(DateTime.Now, "E","Motif : "+((TELMotifRappel)e.Item).SujetDesc+Environment.NewLine+ _txtmsg, false, ((TELMotifRappel)e.Item).ID, false, null, true, config.TempCodeAidant);
                await DisplayAlert("Information", "Message envoyé !", "OK");
                try
                {
                   var myservice = new Class1Myservice();
                   // A failure here is ignored because the message is already stored and the user
                   // has been told it was sent.
                   myservice.doselectrefresh("SENDMESS");
                }
                catch (Exception ex)
                {
                }
                ViewModelHome vm = new ViewModelHome();
                // Setting MainPage replaces the whole navigation stack, which also removes this
                // modal and the chat page beneath it.
                Application.Current.MainPage = new FormHome(vm);
            }
        }
    }
}
