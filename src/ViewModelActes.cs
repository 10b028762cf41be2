/*
 * Bindable state for choosing the acts of an intervention. The same class serves as both the page
 * model and each list item. `RempliActe` fills `Actes` from the act catalogue, either all acts or
 * those matching a search string. `RempliIDPlan` loads the planning entry with flag `"F"`. It must
 * run before `rempliChoixActe`, which reads `Plan.IDPLAN` to list the planned acts in green in
 * `ViewActe`. `SelectItem` appends an act in yellow and `SelectItemdel` removes one. Each data
 * call opens a new `ClassDataBD`.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace DorneVel
{
    public class ViewModelActes : ViewModelBase
    {
        private int _iD;
        private ObservableCollection<ViewModelActes> _viewActe;
        private bool _enabled;
        private string _heure;
        private string _nomprenomaidant;
        private string _codesearch;
        private string _pleCode;
        private DateTime _dateheure;
        private ObservableCollection<ViewModelActes> _actes;
        private ObservableCollection<TELACTE> _choixactes;
        private TELPLANNING _plan;
        private Color _textColor;
        private string _acteCode;
        private string _acteDesc;
        private bool _actSaiQte;
        private bool _actSaiMesure;
        private string _nbSaiQte;

        public ViewModelActes(){}

        /// <summary>
        /// Only stores the aide code and timestamp; nothing is loaded from the database here.
        /// </summary>
        public ViewModelActes(string plecode, DateTime datehptg)
        {
            PleCode = plecode;
            Dateheure = datehptg;
        }

        public int ID
        {
            get { return _iD; }
            set { _iD = value; RaisePropertyChanged("ID"); }
        }

        /// <summary>
        /// The chosen acts: green for planned ones added by `rempliChoixActe`, yellow for ones
        /// added by `SelectItem`.
        /// </summary>
        public ObservableCollection<ViewModelActes> ViewActe
        {
            get { return _viewActe; }
            set { _viewActe = value; RaisePropertyChanged("ViewActe"); }
        }

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; RaisePropertyChanged("enabled"); }
        }

        public string Heure
        {
            get { return _heure; }
            set { _heure = value; RaisePropertyChanged("Heure"); }
        }

        public string Nomprenomaidant
        {
            get { return _nomprenomaidant; }
            set { _nomprenomaidant = value; RaisePropertyChanged("Nomprenomaidant"); }
        }

        public string codesearch
        {
            get { return _codesearch; }
            set { _codesearch = value; RaisePropertyChanged("codesearch"); }
        }

        public string PleCode
        {
            get { return _pleCode; }
            set { _pleCode = value; RaisePropertyChanged("PleCode"); }
        }

        public DateTime Dateheure
        {
            get { return _dateheure; }
            set { _dateheure = value; RaisePropertyChanged("Dateheure"); }
        }

        /// <summary>
        /// Removes by reference, since the class does not override `Equals`. `ViewActe` must
        /// already exist, which means `rempliChoixActe` or `SelectItem` ran first.
        /// </summary>
        internal void SelectItemdel(ViewModelActes acte)
        {
            this.ViewActe.Remove(acte);
        }

        public ObservableCollection<ViewModelActes> Actes
        {
            get { return _actes; }
            set { _actes = value;  RaisePropertyChanged("Actes"); }
        }

        public ObservableCollection<TELACTE> Choixactes
        {
            get { return _choixactes; }
            set { _choixactes = value; RaisePropertyChanged("Choixactes"); }
        }

        public TELPLANNING Plan
        {
            get { return _plan; }
            set { _plan = value; RaisePropertyChanged("Plan"); }
        }

        public Color TextColor
        {
            get { return _textColor; }
            set { _textColor = value;RaisePropertyChanged("TextColor"); }
        }

        public string ActeCode
        {
            get { return _acteCode; }
            set { _acteCode = value; RaisePropertyChanged("ActeCode"); }
        }

        public string ActeDesc
        {
            get { return _acteDesc; }
            set { _acteDesc = value; RaisePropertyChanged("ActeDesc"); }
        }

        public bool ActSaiQte
        {
            get { return _actSaiQte; }
            set { _actSaiQte = value; RaisePropertyChanged("ActSaiQte"); }
        }

        public bool ActSaiMesure
        {
            get { return _actSaiMesure; }
            set { _actSaiMesure = value; RaisePropertyChanged("ActSaiMesure"); }
        }

        public string NbSaiQte
        {
            get { return _nbSaiQte; }
            set { _nbSaiQte = value; RaisePropertyChanged("NbSaiQte"); }
        }

        /// <summary>
        /// Only clears the `enabled` flag; bindings on that property decide what gets disabled.
        /// </summary>
        public void desactiveBTNs()
        {
            enabled = false;
        }

        /// <summary>
        /// Catalogue entries only get code, description and the two entry flags. `TextColor` keeps
        /// its default.
        /// </summary>
        public void RempliActe()
        {
            ClassDataBD data = new ClassDataBD();
            var lesactes = data.Getactes();
            // The collection is replaced before the query, so a null or empty result leaves an
            // empty list rather than the previous one.
            Actes = new ObservableCollection<ViewModelActes>();
            if (lesactes != null && lesactes.Any())
            {
                foreach (var a in lesactes)
                {
                    ViewModelActes Modelact = new ViewModelActes();
                    Modelact.ActeCode = a.Actecode;
                    Modelact.ActeDesc = a.ActeDesc;
                    Modelact.ActSaiQte = a.ActSaiQte;
                    Modelact.ActSaiMesure = a.ActSaiMesure;
                    this.Actes.Add(Modelact);
                }
            }
        }


        public void RempliIDPlan(string placode, string plecode, DateTime dated)
        {
            ClassDataBD data = new ClassDataBD();
            // Flag `"F"` is passed here, where `ViewModelActesARealiser` passes `"D"` for the same
            // lookup.
            Plan = data.GetPlanPourInterClient(placode, plecode, dated, "F");
        }


        /// <summary>
        /// Rempli la liste des actes réalisés depuis le dernier pointage.
        /// </summary>
        public void rempliChoixActe()
            {
            ClassDataBD data = new ClassDataBD();
            // Needs `Plan` to be set by `RempliIDPlan`, since `IDPLAN` is read without a check.
            var lesplanactes = data.GetActesPourInter(this.Plan.IDPLAN);
            // Replaces the list, so acts added earlier through `SelectItem` are dropped.
            ViewActe = new ObservableCollection<ViewModelActes>();
            foreach (var a in lesplanactes)
            {
                // Every `Numacte` must match a catalogue act, because the lookup's fields are read
                // directly.
                var unacte = data.GetActeByCodeActe(a.Numacte);
                ViewModelActes ModelAct = new ViewModelActes();

                ModelAct.ActeCode = unacte.Actecode;
                ModelAct.ActeDesc = unacte.ActeDesc;
                ModelAct.ActSaiQte = unacte.ActSaiQte;
                ModelAct.ActSaiMesure = unacte.ActSaiMesure;
                ModelAct.TextColor = Color.Green;
                this.ViewActe.Add(ModelAct);
            }
        }





        /// <summary>
        /// recherche une liste des actes répondant au critère donné en param.
        /// </summary>
        public void RempliActe(string codecherche)
        {
            // Same build as the parameterless overload, but `codecherche` is passed to `Getactes`
            // to filter the catalogue.
            Actes = new ObservableCollection<ViewModelActes>();
            ClassDataBD data = new ClassDataBD();
            var lesactes = data.Getactes(codecherche);
            if (lesactes != null && lesactes.Any())
            {
                foreach (var a in lesactes)
                {
                    ViewModelActes Modelact = new ViewModelActes();
                    Modelact.ActeCode = a.Actecode;
                    Modelact.ActeDesc = a.ActeDesc;
                    Modelact.ActSaiQte = a.ActSaiQte;
                    Modelact.ActSaiMesure = a.ActSaiMesure;
                    this.Actes.Add(Modelact);
                }
            }
        }


        public void SelectItem(ViewModelActes Acte)
            {
            // Creates the list on first use, so acts can be picked before `rempliChoixActe` has
            // run.
            if (this.ViewActe == null)
            {
                this.ViewActe = new ObservableCollection<ViewModelActes>();
            }
            // The passed instance itself is recoloured and added, not a copy, so the yellow also
            // shows wherever that same item is displayed. Adding one item twice stores two
            // references.
            Acte.TextColor = Color.Yellow;
            this.ViewActe.Add(Acte);
        }

    }

}
