/*
 * Turns messages into bindable rows for a conversation view and keeps them in Vmm. RempliMessages
 * has two modes, chosen by whether Vmm exists yet. The first call creates Vmm and loads getMsg for
 * the config's aidant code. Later calls load getMsgrecu and append only messages whose ID is not
 * already present. Row colours are decided here rather than in the view, and each row is itself a
 * ViewModelMessagerie whose Vmm and Messages stay unset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace DorneVel
{
    public class ViewModelMessagerie : ViewModelBase
    {
        private ObservableCollection<TELMsg> _messages;
        private string _placode;
        private ObservableCollection<ViewModelMessagerie> _vmm;
        private int _iD;
        private DateTime _dateMSG;
        private long _tickdateMsg;
        private string _tXTMsg;
        private string _sens;
        private Boolean _typeRappel;
        private Boolean _emis;
        private string _userBO;
        private bool _lu;
        private Color _couleurTxt;
        private Color _couleurBack;
        private int _disposition;
        private string _envoieMessage;

       

        public ObservableCollection<TELMsg> Messages
        {
            get => _messages;

            set
            {
                _messages = value;
                RaisePropertyChanged("Messages");
            }
        }

        public string Placode
        {
            get => _placode;

            set
            {
                _placode = value;
                RaisePropertyChanged("Placode");
            }
        }
        public ObservableCollection<ViewModelMessagerie> Vmm
        {
            get { return _vmm; }
            set
            {
                _vmm = value;
                RaisePropertyChanged("Vmm");
            }
        }

        public int ID
        {
            get => _iD;
            set
            {
                _iD = value;
                RaisePropertyChanged("ID");
            }
        }
        public DateTime DateMSG
        {
            get => _dateMSG;
            set
            {
                _dateMSG = value;
                RaisePropertyChanged("DateMSG");
            }
        }
        public long TickDateMsg
        {
            get => _tickdateMsg;
            set
            {
                _tickdateMsg = value;
                RaisePropertyChanged("TickDateMsg");
            }
        }
        public string TXTMsg
        {
            get => _tXTMsg;
            set
            {
                _tXTMsg = value;
                RaisePropertyChanged("Message");
            }
        }

        public string Sens
        {
            get => _sens;
            set
            {
                _sens = value;
                RaisePropertyChanged("Sens");
            }
        }

        public bool TypeRappel
        {
            get => _typeRappel;

            set
            {
                _typeRappel = value;
                RaisePropertyChanged("TypeRappel");
            }
        }

        public bool Emis
        {
            get => _emis;

            set
            {
                _emis = value;
                RaisePropertyChanged("Emis");
            }
        }

        public string UserBO
        {
            get => _userBO;
            set
            {
                _userBO = value;
                RaisePropertyChanged("UserBO");
            }
        }

        public bool Lu
        {
            get => _lu;
            set
            {
                _lu = value;
                RaisePropertyChanged("Lu");
            }
        }

        public Color CouleurTxt
        {
            get => _couleurTxt;
            set
            {
                _couleurTxt = value;
                RaisePropertyChanged("CouleurTxt");
            }
        }

        public Color CouleurBack
        {
            get => _couleurBack;
            set
            {
                _couleurBack = value;
                RaisePropertyChanged("CouleurBack");
            }
        }

        public int Disposition
        {
            get => _disposition;
            set
            {
                _disposition = value;
                RaisePropertyChanged("Disposition");
            }
        }

        public string EnvoieMessage
        {
            get => _envoieMessage;
            set
            {
                _envoieMessage = value;
                RaisePropertyChanged("EnvoieMessage");
            }
        }

        public void RempliMessages()
        {
            ClassDataBD bd = new ClassDataBD();
            // A null Vmm marks the first load. After that the existing collection is kept and
            // added to, so rows already bound stay in place.
            if (Vmm != null)
            {
                // The aidant code for both queries comes from GetTelConfig's TempCodeAidant, not
                // from this instance's Placode.
                TelConfig config = bd.GetTelConfig();

                // Only messages returned by getMsgrecu are considered. Rows already in Vmm that
                // are not returned are kept, so this method never removes anything from the list.
                foreach (TELMsg lemsg in bd.getMsgrecu(config.TempCodeAidant))
                {
                    // Matching is by ID alone, so a message already in Vmm is skipped even if its
                    // other fields changed. Each check scans the whole of Vmm.
                    if (Vmm.Where(x => x.ID == lemsg.ID).FirstOrDefault() == null)
                    {
                        ViewModelMessagerie vmmessage = new ViewModelMessagerie();

                        vmmessage.ID = lemsg.ID;
                        vmmessage.DateMSG = lemsg.DateMSG;
                        // Ticks count 100-nanosecond units, so a later DateMSG always gives a
                        // larger TickDateMsg.
                        vmmessage.TickDateMsg = lemsg.DateMSG.Ticks;
                        vmmessage.Sens = lemsg.Sens;
                        vmmessage.TXTMsg = lemsg.TXTMessage;
                        vmmessage.Placode = lemsg.placode;
                        vmmessage.TypeRappel = lemsg.TypeRappel;
                        vmmessage.Emis = lemsg.Emis;
                        // The sender is prefixed for display, e.g. UserBO "X" becomes "De: X".
                        vmmessage.UserBO = "De: " + lemsg.UserBO;
                        vmmessage.Lu = lemsg.Lu;
                        if (vmmessage.TypeRappel)
                        {
                            vmmessage.CouleurBack = Color.Red;
                            vmmessage.CouleurTxt = Color.White;
                        }
                        else
                        {
                            vmmessage.CouleurBack = Color.FromHex("#D2D2D2");
                            vmmessage.CouleurTxt = Color.Black;
                        }
                        // Both branches set Disposition to 1 for every row; no other value is
                        // assigned here.
                        vmmessage.Disposition = 1;
                        Vmm.Add(vmmessage);
                    }
                }
            }
            else
            {
                // Vmm is created before the query, so even an empty or null result leaves a
                // non-null Vmm and the next call takes the append path.
                this.Vmm = new ObservableCollection<ViewModelMessagerie>();

                TelConfig config = bd.GetTelConfig();

                IEnumerable<TELMsg> ilemessage = bd.getMsg(config.TempCodeAidant);
                if ((ilemessage != null) && (ilemessage.Any()))
                {
                    foreach (TELMsg lemsg in ilemessage)
                    {

                        ViewModelMessagerie vmmessage = new ViewModelMessagerie();

                        vmmessage.ID = lemsg.ID;
                        vmmessage.DateMSG = lemsg.DateMSG;
                        vmmessage.TickDateMsg = lemsg.DateMSG.Ticks;
                        vmmessage.Sens = lemsg.Sens;
                        vmmessage.TXTMsg = lemsg.TXTMessage;
                        vmmessage.Placode = lemsg.placode;
                        vmmessage.TypeRappel = lemsg.TypeRappel;
                        vmmessage.Emis = lemsg.Emis;
                        vmmessage.UserBO = "De: " + lemsg.UserBO;
                        vmmessage.Lu = lemsg.Lu;
                        // This mapping repeats the append branch field by field. A change to row
                        // fields or colours must be made in both places for first-load and
                        // appended rows to look alike.
                        if (vmmessage.TypeRappel)
                        {
                            vmmessage.CouleurBack = Color.Red;
                            vmmessage.CouleurTxt = Color.White;
                        }
                        else
                        {
                            vmmessage.CouleurBack = Color.FromHex("#D2D2D2");
                            vmmessage.CouleurTxt = Color.Black;
                        }
                        vmmessage.Disposition = 1;
                        Vmm.Add(vmmessage);
                    }
                }
            }
        }

    }
}
