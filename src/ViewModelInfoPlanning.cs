/*
 * Backs a detail view for one planning entry and the acts attached to it. RempliIDPlan loads the
 * entry into Plan by the two codes and the date. RempliActes then reads Plan.IDPLAN to fetch the
 * acts, so Plan must already be set when it is called. The class also serves as the row type for
 * each act, and such a row fills only ActenumETnom, Duree and Observations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DorneVel
{
    public class ViewModelInfoPlanning : ViewModelBase
    {
        private string _idNomPreAide;
        private string _idAide;
        private string _adresse;
        private string _horaires;
        private ObservableCollection<ViewModelInfoPlanning> _actes;
        private string _actenumETnom;
        private string _duree;
        private TELPLANNING _plan;
        private string _observations;

        public string IdNomPreAide
        {
            get => _idNomPreAide;
            set
            {
                _idNomPreAide = value;
                RaisePropertyChanged("IdNomPreAide");
            }
        }

        public string IdAide
        {
            get => _idAide;
            set
            {
                _idAide = value;
                RaisePropertyChanged("IdAide");
            }
        }

        public String Adresse
        {
            get => _adresse;

            set
            {
                _adresse = value;
                RaisePropertyChanged("Adresse");
            }
        }

        public String Horaires
        {
            get => _horaires;
            set
            {
                _horaires = value;
                RaisePropertyChanged("Horaires");
            }
        }

        /// <summary>
        /// Unlike the other properties, this one raises no change notification, so later
        /// assignments are not signalled to bindings.
        /// </summary>
        public bool GIvisible { get; set; }

        public ObservableCollection<ViewModelInfoPlanning> Actes
        {
            get => _actes;

            set
            {
                _actes = value;
                RaisePropertyChanged("Actes");
            }
        }

        public string ActenumETnom
        {
            get => _actenumETnom;

            set
            {
                _actenumETnom = value;
                RaisePropertyChanged("ActenumETnom");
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

        public TELPLANNING Plan
        {
            get => _plan;
            set
            {
                _plan = value;
                RaisePropertyChanged("Plan");
            }
        }

        public string Observations
        {
            get => _observations;
            set
            {
                _observations = value;
                RaisePropertyChanged("Observations");
            }
        }


        public void RempliIDPlan(string placode, string plecode, DateTime dated)
        {
            ClassDataBD bd = new ClassDataBD();

            Plan = bd.GetPlanPourInterClientunique(placode, plecode, dated);
        }

        public void RempliActes()
        {
            ClassDataBD bd = new ClassDataBD();
            // Actes is replaced before the query, so a null or empty result leaves an empty list,
            // not the previous acts.
            Actes = new ObservableCollection<ViewModelInfoPlanning>();

            IEnumerable<TELPLANACTE> planactes = bd.GetActesPourInter(Plan.IDPLAN);

            if ((planactes != null) && (planactes.Any()))
            {
                foreach (TELPLANACTE planacte in planactes)
                {
                    ViewModelInfoPlanning vmp = new ViewModelInfoPlanning();
                    // Each act's description comes from a separate lookup by its number, which
                    // costs one extra query per row. For example, act 12 with description D shows
                    // as "12 - D".
                    vmp.ActenumETnom = planacte.Numacte + " - " + bd.GetActeByCodeActe(planacte.Numacte).ActeDesc;
                    // Duration is in minutes, e.g. DureeTache 30 gives "Durée : 30 min".
                    vmp.Duree = "Durée : " + planacte.DureeTache + " min";
                    vmp.Observations = planacte.Observations;
                    Actes.Add(vmp);
                }
            }
        }
    }
}
