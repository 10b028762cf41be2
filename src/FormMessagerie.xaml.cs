/*
 * Chat screen bound to a ViewModelMessagerie whose Vmm collection holds the messages. Opening it
 * calls updatemessagetousalu on the local store and scrolls MessagesListView to its last item.
 * Sending a message takes one of two paths. The first stores the outgoing message, appends it to
 * Vmm and triggers the SENDMESS and GETMESS refreshes. The second, used when the config's MotifMsg
 * is set, hands the text to FormMotifMessage instead.
 */
using DorneVel.Droid;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    public partial class FormMessagerie : ContentPage
    {
        private ViewModelMessagerie _viewModel;
        public FormMessagerie()
        {
        }

        public FormMessagerie(ViewModelMessagerie vm)
        {

            // Any exception during setup is caught and ignored, including one thrown by
            // InitializeComponent.
            try
            {
                InitializeComponent();
                Title = "Messagerie";
                _viewModel = vm;
                BindingContext = _viewModel;
                ListView lsview1 = MessagesListView;
                var mondb = new ClassDataBD();
                mondb.updatemessagetousalu("");

                try
                {
                    // If ItemsSource is null, Cast throws and the inner catch skips the scroll,
                    // while the page still opens.
                    object lastItem = lsview1.ItemsSource.Cast<object>().LastOrDefault();
                    lsview1.ScrollTo(lastItem, ScrollToPosition.End, false);
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Public helper that repeats the constructor's scroll to the last item and ignores any
        /// error.
        /// </summary>
        public void scroll()
        {
            try
            {
                object lastItem = MessagesListView.ItemsSource.Cast<object>().LastOrDefault();
                MessagesListView.ScrollTo(lastItem, ScrollToPosition.End, false);
            }
            catch (Exception ex)
            {
            }
        }

        void MessagesListView_Refreshing(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The refresh gesture only scrolls the list that raised it to its last item;
                // nothing is reloaded here.
                object lastItem = ((ListView)sender).ItemsSource.Cast<object>().LastOrDefault();
                ((ListView)sender).ScrollTo(lastItem, ScrollToPosition.End, false);
            }
            catch (Exception ex)
            {
            }
        }

        void MessagesListView_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
        }

        public void TimeElapse(object sender, EventArgs e)
        {
        }

        void BTN_Envoyer_Click(object sender, EventArgs e)
        {
            var mondb = new ClassDataBD();
            TelConfig config = mondb.GetTelConfig();

            // Blank or whitespace-only text does nothing, and MotifMsg decides between a direct
            // send and choosing a reason first.
            if (!string.IsNullOrWhiteSpace(_viewModel.EnvoieMessage) && !config.MotifMsg)
            {
                // The message is stored first and then mirrored into Vmm, so the screen shows it
                // before any network refresh.
                mondb.insertmessage(DateTime.Now, "E", _viewModel.EnvoieMessage, false, 0, false, null, false, config.TempCodeAidant);//on le met en base

                ViewModelMessagerie vm = new ViewModelMessagerie();
                vm.Placode = config.TempCodeAidant;
                vm.DateMSG = DateTime.Now;
                vm.Sens = "E";
                vm.TXTMsg = _viewModel.EnvoieMessage;
                vm.TypeRappel = false;
                vm.Emis = false;
                // Outgoing entries are drawn with a light grey background and black text.
                vm.CouleurBack = Xamarin.Forms.Color.FromHex("#D2D2D2");
                vm.CouleurTxt = Xamarin.Forms.Color.Black;
                vm.UserBO = "";
                vm.Lu = false;
                _viewModel.Vmm.Add(vm);//on l'ajoute a la liste en view model -> en même temps a la liste en mémoire
                // EnvoieMessage is cleared only after both the stored copy and the displayed copy
                // have the text.
                _viewModel.EnvoieMessage = "";
                ListView lsview1 = MessagesListView;
                // Scrolls to the new last item, which is the message just added.
                object lastItem = lsview1.ItemsSource.Cast<object>().LastOrDefault();
                lsview1.ScrollTo(lastItem, ScrollToPosition.End, false);
                try
                {
                    // Errors from either refresh are ignored, and the message remains in the local
                    // store.
                    var myservice = new Class1Myservice();
                    myservice.doselectrefresh("SENDMESS");
                    myservice.doselectrefresh("GETMESS");
                }
                catch (Exception ex)
                {
                }
            }
            else if (!string.IsNullOrWhiteSpace(_viewModel.EnvoieMessage) && config.MotifMsg)
            {
                // With MotifMsg set, nothing is stored here. The text goes to FormMotifMessage,
                // which stores it once a reason is picked, and EnvoieMessage is left as typed.
                ViewModelRappel vm = new ViewModelRappel();
                Navigation.PushModalAsync(new FormMotifMessage(vm, _viewModel.EnvoieMessage));

            }



        }
    }
}
