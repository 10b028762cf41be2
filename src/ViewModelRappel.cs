/*
 * Fills one bindable list, ListeSujet, from either of two sources: getTypeRappel via
 * rempliListeRappel or getMotifMsg via rempliListeMsg. Each call replaces the whole collection, so
 * whichever ran last decides what the view shows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorneVel
{
    public class ViewModelRappel : ViewModelBase
    {
        private ObservableCollection<TELMotifRappel> _listeSujet;

        public ObservableCollection<TELMotifRappel> ListeSujet
        {
            get => _listeSujet;

            set
            {
                _listeSujet = value;
                RaisePropertyChanged("ListeSujet");
            }
        }

        public void rempliListeRappel()
        {
            ClassDataBD bd = new ClassDataBD();

            IEnumerable<TELMotifRappel> motifs = bd.getTypeRappel();
            
                // The ObservableCollection constructor throws ArgumentNullException if the source
                // is null.
                ListeSujet = new ObservableCollection<TELMotifRappel>(motifs);
        }

        public void rempliListeMsg()
        {
            ClassDataBD bd = new ClassDataBD();

            IEnumerable<TELMotifRappel> motifs = bd.getMotifMsg();

            ListeSujet = new ObservableCollection<TELMotifRappel>(motifs);
        }
    }
}
