/*
 * SQLite row of device settings. `ViewModelHome` reads `TempCodeAidant` first and falls back to
 * `CodeAidant`, writing that value back when the temporary code is empty.
 */
using System;
using SQLite;

namespace DorneVel
{
    public class TelConfig
    {
        public TelConfig()
        {
        }
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string CodeAidant { get; set; }
        public Boolean FinUniquement { get; set; }
        public string NFCouQR { get; set; }
        public Boolean AffacteDebut { get; set; }
        public Boolean AffacteFin { get; set; }
        public int PlNbAvant { get; set; }
        public Boolean TelTout { get; set; }
        public int DureeTel { get; set; }
        public Boolean SMS { get; set; }
        public int DelaiSynchro { get; set; }
        public int MessHisto { get; set; }
        public Boolean RaZaFaire { get; set; }
        public Boolean StopTel { get; set; }
        /// <summary>
        /// An empty string here means no temporary aidant is set.
        /// </summary>
        public string TempCodeAidant { get; set; }
        public Boolean Partiel { get; set; }
        public int LocalisationGPS { get; set; }
        public int DetailClient { get; set; }
        public Boolean MotifMsg { get; set; }
        public int DelaiFinInter { get; set; }
        public Boolean MesureActe { get; set; }
        public Boolean PlanningBenef { get; set; }
    }
}
