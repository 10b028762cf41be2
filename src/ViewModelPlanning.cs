/*
 * Builds one day's planning for an aidant as a list of bindable rows. RempliPlanning records the
 * day and its short date text on the outer instance and queries getPlanning for that code and day.
 * It turns each entry into a row carrying a time range, duration, background colour and client
 * details looked up by Plecode. The class is both the page model and the row type, so row fields
 * such as HDeb sit beside page fields such as Jour. Each call replaces Vmp entirely.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using XamForms.Controls;

namespace DorneVel
{
    public class ViewModelPlanning : ViewModelBase
    {
        private int _iDPLAN;
        private string _placode;
        private string _plecode;
        private DateTime _dateDeb;
        private DateTime _tickdatedeb;
        public int _dureePrest;
        private string _caction;
        private ObservableCollection<ViewModelPlanning> _vmp;
        private string _duree;
        private string _jour;
        private string _hDeb;
        private string _nomPrenomAide;
        private string _pleAd;
        private string _pleCPVille;
        private Color _bckColor;
        private DateTime _date;
        private Color _BleuGris;
        private long _tickJour;
        private ObservableCollection<SpecialDate> _lESDATES;

        public int IDPLAN
        {
            get => _iDPLAN;
            set
            {
                _iDPLAN = value;
                RaisePropertyChanged("IDPLAN");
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

        public string Plecode
        {
            get => _plecode;

            set
            {
                _plecode = value;
                RaisePropertyChanged("Plecode");
            }
        }

        public DateTime DateDeb
        {
            get => _dateDeb;

            set
            {
                _dateDeb = value;
                RaisePropertyChanged("DateDeb");
            }
        }

        public DateTime tickdatedeb
        {
            get => _tickdatedeb;

            set
            {
                _tickdatedeb = value;
                RaisePropertyChanged("tickdatedeb");
            }
        }

        public int DureePrest
        {
            get => _dureePrest;

            set
            {
                _dureePrest = value;
                RaisePropertyChanged("DureePrest");
            }
        }

        public string Caction
        {
            get => _caction;

            set
            {
                _caction = value;
                RaisePropertyChanged("Caction");
            }
        }

        public ObservableCollection<ViewModelPlanning> Vmp
        {
            get => _vmp;

            set
            {
                _vmp = value;
                RaisePropertyChanged("Vmp");
            }
        }

        public string Duree
        {
            get => _duree;

            set
            {
                _duree = value;
                RaisePropertyChanged("Duree");
            }
        }

        public string Jour
        {
            get => _jour;
            set
            {
                _jour = value;
                RaisePropertyChanged("Jour");
            }
        }

        public string HDeb
        {
            get => _hDeb;

            set
            {
                _hDeb = value;
                RaisePropertyChanged("HDeb");
            }
        }

        public string NomPrenomAide
        {
            get => _nomPrenomAide;

            set
            {
                _nomPrenomAide = value;
                RaisePropertyChanged("NomPrenomAide");
            }
        }

        public string PleAd
        {
            get => _pleAd;
            set
            {
                _pleAd = value;
                RaisePropertyChanged("AdresseAide");
            }
        }

        public string PleCPVille
        {
            get => _pleCPVille;

            set
            {
                _pleCPVille = value;
                RaisePropertyChanged("PleCPVille");
            }
        }

        public Color BckColor 
        {
            get => _bckColor;
            set
            {
                _bckColor = value;
                RaisePropertyChanged("BckColor");
            }
        }
       
        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                RaisePropertyChanged("Date");
            }
        }
 
        public Color BleuGris
        {
            get => _BleuGris;
            set
            {
                _BleuGris = value;
                RaisePropertyChanged("BleuGris");
            }
        }

        public long TickJour
        {
            get => _tickJour;

            set
            {
                _tickJour = value;
                RaisePropertyChanged("TickJour");
            }
        }

        public ObservableCollection<SpecialDate> LESDATES
        {
            get => _lESDATES;

            set
            {
                _lESDATES = value;
                RaisePropertyChanged("LESDATES");
            }
        }

        public void RempliPlanning(DateTime date, string placode)
        {
            // Date is set first because getPlanning is passed the Date property rather than the
            // parameter; both hold the same value here.
            this.Date = date;
            this.Jour = date.ToShortDateString();
            // BleuGris is set only on the outer instance; rows do not receive it.
            this.BleuGris = Color.FromRgb(112, 146, 190);

            ClassDataBD bd = new ClassDataBD();
            Vmp = new ObservableCollection<ViewModelPlanning>();
            IEnumerable<TELPLANNING> ilesTache = bd.getPlanning(placode, Date);

            if ((ilesTache != null) && (ilesTache.Any()))
            {
                // Each row is a fresh ViewModelPlanning, and its Placode and Caction are not set
                // here.
                foreach (TELPLANNING lTache in ilesTache)
                {
                    ViewModelPlanning _vmp = new ViewModelPlanning();
                    _vmp.IDPLAN = lTache.IDPLAN;
                    _vmp.Plecode = lTache.Plecode;
                    _vmp.DateDeb = lTache.DateDeb;
                    // TickJour is copied directly from the entry's tickJour rather than derived
                    // from DateDeb.
                    _vmp.TickJour = lTache.tickJour;
                    // Null, "" and "0" give Transparent, and "1", "2", "3" give the three hex
                    // colours, with trailing spaces ignored for those three. The null and empty
                    // tests come first, so TrimEnd is never called on null. The "0" test is exact,
                    // so "0 " matches no branch, and neither does any other code; BckColor then
                    // keeps its default Color value.
                    if (lTache.Couleur == null)
                    {
                        _vmp.BckColor = Color.Transparent;
                    }
                    else if (lTache.Couleur == "0")
                    {
                        _vmp.BckColor = Color.Transparent;
                    }
                    else if (lTache.Couleur == "")
                    {
                        _vmp.BckColor = Color.Transparent;
                    }
                    else if (lTache.Couleur.TrimEnd() == "1")
                    {
                        _vmp.BckColor = Color.FromHex("#DB2525");
                    }
                    else if (lTache.Couleur.TrimEnd() == "2")
                    {
                        _vmp.BckColor = Color.FromHex("#FE8801");
                    }
                    else if (lTache.Couleur.TrimEnd() == "3")
                    {
                        _vmp.BckColor = Color.FromHex("#0184F6");
                    }

                    // The end time is the start plus DureePrest minutes. For example, 08:30 plus
                    // 45 gives 09:15, shown as "08:30 - 09:15". TimeOfDay wraps past midnight, so
                    // 23:30 plus 60 shows "23:30 - 00:30".
                    DateTime dFin = lTache.DateDeb.AddMinutes(lTache.DureePrest);
                    // TimeSpan.ToString yields hh:mm:ss here, so the first five characters are
                    // hours and minutes.
                    _vmp.HDeb = (lTache.DateDeb.TimeOfDay.ToString().Substring(0, 5) + " - " + dFin.TimeOfDay.ToString().Substring(0, 5));
                    // E.g. 45 gives "Durée: 45 mn".
                    _vmp.Duree = "Durée: " + lTache.DureePrest.ToString() + " mn";
                    // Any exception from the client lookup or from reading its fields falls back
                    // to showing the raw Plecode. The address fields are then left unset, and the
                    // row is still added.
                    try
                    {
                        TELPLAIDE client = bd.chercheClient(_vmp.Plecode);
                        _vmp.NomPrenomAide = client.PLECode + " - " + client.PLENomPrenom;
                        // The three address lines are joined with single spaces, so empty or null
                        // parts leave extra spaces.
                        _vmp.PleAd = client.PleAd1 + " " + client.PleAd2 + " " + client.PleAd3;
                        _vmp.PleCPVille = client.PleCP + " " + client.PleVill;

                    }
                    catch
                    {
                        _vmp.NomPrenomAide = _vmp.Plecode;
                    }
                    Vmp.Add(_vmp);

                }

            }
        }
    }
}
