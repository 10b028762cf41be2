/*
 * Bindable list of the acts planned for an intervention, built in two steps. `RempliIDPlan` loads
 * the planning entry with flag `"D"`. Then `RempliActes` reads its `IDPLAN` and turns each planned
 * act into a display item with a code-and-description label and a duration text. As in
 * `ViewModelActes`, one class is both the page model and the type of the list items.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace DorneVel
{
   public class ViewModelActesARealiser : ViewModelBase
    {
        private TELPLANNING _plan;
        private ObservableCollection<TELPLANACTE> _actes;
        private ObservableCollection<ViewModelActesARealiser> _vma;
        private string _actenumETnom;
        private string _duree;
        private string _numacte;
        private string _observations;


        public TELPLANNING Plan
        {
            get { return _plan; }
            set { _plan = value; RaisePropertyChanged("Plan"); }
        }

        public ObservableCollection<TELPLANACTE> Actes
        {
            get { return _actes; }
            set { _actes = value; RaisePropertyChanged("Actes"); }
        }

        public ObservableCollection<ViewModelActesARealiser> Vma
        {
            get { return _vma; }
            set { _vma = value; RaisePropertyChanged("Vma"); }
        }

        public string ActenumETnom
        {
            get { return _actenumETnom; }
            set { _actenumETnom = value; RaisePropertyChanged("ActenumETnom"); }
        }

        public string Duree
        {
            get { return _duree; }
            set { _duree = value; RaisePropertyChanged("Duree"); }
        }

        public string Numacte
        {
            get { return _numacte; }
            set { _numacte = value; RaisePropertyChanged("Numacte"); }
        }

        public string Observations
        {
            get { return _observations; }
            set { _observations = value; RaisePropertyChanged("Observations"); }
        }

        public void RempliIDPlan(string placode, string plecode, DateTime dated)
        {
            ClassDataBD data = new ClassDataBD();
            // `RempliActes` reads `Plan.IDPLAN` without a check, so this must run first.
            Plan = data.GetPlanPourInterClient(placode, plecode, dated, "D");
        }

        public void RempliActes()
        {
            ClassDataBD data = new ClassDataBD();
            // Replaced before the query, so a null or empty result leaves an empty list.
            Vma = new ObservableCollection<ViewModelActesARealiser>();
            var cesactes = data.GetActesPourInter(this.Plan.IDPLAN);
            if (cesactes != null && cesactes.Any()) {
                foreach (var a in cesactes)
                {
                    ViewModelActesARealiser vm = new ViewModelActesARealiser();
                    // Each planned act's code must match a catalogue act, since `ActeDesc` is read
                    // without a check.
                    var unacte = data.GetActeByCodeActe(a.Numacte);
                    vm.Numacte = a.Numacte;
                    vm.Observations = a.Observations;
                    // Example: `Numacte` `"X12"` with description `"desc"` gives `"X12 - desc"`.
                    vm.ActenumETnom = a.Numacte + " - " + unacte.ActeDesc;
                    // Example: `DureeTache` 30 gives `"Durée: 30min"`.
                    vm.Duree = "Durée: " + a.DureeTache + "min";
                    Vma.Add(vm);
                }
            }
        }

        

    }
}
