/*
 * Supplies contact lists for calling screens, all feeding one Contacts collection. The four fill
 * methods each replace Contacts from a different query. triContact regroups whatever Contacts
 * holds into ContactsGrouped, so it needs one of the fill methods to have run first. The config
 * flag TelTout also drives layout values: Visible and Columnspan in RempliClients, and AppelLibre
 * in RempliStructure.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DorneVel
{
    public class ViewModelUrgence : ViewModelBase
    {
        private string _laRecherche;
        private ObservableCollection<TELCONTACT> _contacts;
        private ObservableCollection<Grouping<string, TELCONTACT>> _contactsGrouped;
        private bool _visible;
        private int _columnspan;
        private int _appelLibre;


        public string LaRecherche
        {
            get => _laRecherche;
            set
            {
                _laRecherche = value;
                RaisePropertyChanged("LaRecherche");
            }
        }
        public ObservableCollection<TELCONTACT> Contacts
        {
            get => _contacts;

            set
            {
                _contacts = value;
                RaisePropertyChanged("Contacts");
            }
        }

        public ObservableCollection<Grouping<string, TELCONTACT>> ContactsGrouped
        {
            get => _contactsGrouped;
            set
            {
                _contactsGrouped = value;
                RaisePropertyChanged("ContactsGrouped");
            }
        }


        public bool Visible
        {
            get => _visible;

            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        public int Columnspan
        {
            get => _columnspan;

            set
            {
                _columnspan = value;
                RaisePropertyChanged("Columnspan");
            }
        }

        public int AppelLibre
        {
            get => _appelLibre;

            set
            {
                _appelLibre = value;
                RaisePropertyChanged("AppelLibre");
            }
        }


        

        /// <summary>
        /// Contacts are sorted by NomPrenomContact before grouping by FirstLetter. GroupBy keeps
        /// that sorted order inside each group, and each group appears where its first member falls
        /// in the sorted list.
        /// </summary>
        public void triContact()
        {
            var ContactsGrouped = from ContactGroup in Contacts.OrderBy(contact => contact.NomPrenomContact).GroupBy(contact => contact.FirstLetter)
                                  select new Grouping<string, TELCONTACT>(ContactGroup.Key, ContactGroup);

            // The local ContactsGrouped above shadows the property; the this. prefix is what
            // reaches the property here.
            this.ContactsGrouped = new ObservableCollection<Grouping<string, TELCONTACT>>(ContactsGrouped);
        }

          
        public void RempliClientRecherche(string recherche)
        {
            ClassDataBD bd = new ClassDataBD();

            IEnumerable<TELCONTACT> contacts = bd.chercheContactParNom(recherche);

            // Unlike the other fill methods, this one assigns without an emptiness check, so a
            // search with no match clears the list.
            this.Contacts = new ObservableCollection<TELCONTACT>(contacts);
        }


        //Remplissage de la liste des Contacts
        public void RempliClients()
        {
            ClassDataBD bd = new ClassDataBD();

            TelConfig config = bd.GetTelConfig();
            // TelTout true gives Columnspan 1 with Visible true; false gives Columnspan 2 with
            // Visible false.
            if (config.TelTout)
            {
                Columnspan = 1;
                Visible = true;
            }
            else
            {
                Columnspan = 2;
                Visible = false;
            }

            IEnumerable<TELCONTACT> contacts = bd.getContacts();

            // A null or empty result keeps the previous Contacts, so a list from an earlier fill
            // stays on screen.
            if ((contacts != null) && contacts.Any())
            {
                this.Contacts = new ObservableCollection<TELCONTACT>(contacts);
            }
        }

        //Remplissage de la liste des Urgences
        public void RempliUrgence()
        {
            ClassDataBD bd = new ClassDataBD();


            IEnumerable<TELCONTACT> urgence = bd.getUrgence();

            if ((urgence != null) && urgence.Any())
            {
                this.Contacts = new ObservableCollection<TELCONTACT>(urgence);
            }
        }


        //Remplissage de la liste de la Structure
        public void RempliStructure()
        {
            ClassDataBD bd = new ClassDataBD();

            IEnumerable<TELCONTACT> urgence = bd.getStructure();

            TelConfig config = bd.GetTelConfig();
            // TelTout true gives AppelLibre 1, false gives 2. Contacts is still only replaced when
            // the structure query returned rows.
            if (config.TelTout)
            {
                AppelLibre = 1;
            }
            else
            {
                AppelLibre = 2;

            }

            if ((urgence != null) && urgence.Any())
            {
                this.Contacts = new ObservableCollection<TELCONTACT>(urgence);
            }
        }
       

    }
}
