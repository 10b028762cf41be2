/*
 * Builds a bindable list of display rows from ClassDataBD.getPlAidant, one row per record. The
 * same class serves as both the container and the row type: the outer instance holds PlAidant, and
 * each row fills only CodeNomPrenom. PlAidant stays null until RempliAidant has run.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DorneVel
{
    public class ViewModelHomeSansAidant : ViewModelBase
    {
        private ObservableCollection<ViewModelHomeSansAidant> _plAidant;
        private string _codeNomPrenom;

        public ObservableCollection<ViewModelHomeSansAidant> PlAidant
        {
            get => _plAidant;

            set
            {
                _plAidant = value;
                RaisePropertyChanged("PlAidant");
            }
        }
        public string CodeNomPrenom
        {
            get => _codeNomPrenom;

            set
            {
                _codeNomPrenom = value;
                RaisePropertyChanged("CodeNomPrenom");
            }
        }
        public void RempliAidant()
        {
            ClassDataBD c = new ClassDataBD();
            // The list is replaced before the query, so a null or empty result leaves an empty
            // collection instead of null or the previous rows.
            PlAidant = new ObservableCollection<ViewModelHomeSansAidant>();

            IEnumerable<TELPLAIDANT> ilesac = c.getPlAidant();
            if ((ilesac != null) && (ilesac.Any()))
            {
                foreach (TELPLAIDANT lesac in ilesac)
                {
                    ViewModelHomeSansAidant _vmac = new ViewModelHomeSansAidant();
                    // For example, code A1 with name N gives the row text "A1 - N".
                    _vmac.CodeNomPrenom = lesac.PLACode + " - " + lesac.PLANomPrenom;
                    PlAidant.Add(_vmac);
                }

            }
        }

    }
}
