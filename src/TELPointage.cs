using System;
using SQLite;

namespace DorneVel
{
    /// <summary>
    /// SQLite row recording one clock-in or clock-out event: aidant, aide, type, time, acts list,
    /// position and whether it has been sent. The unsent count feeds `ViewModelHome`.
    /// </summary>
    public class TELPointage
    {
        public TELPointage() { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Placode { get; set; }
        public string Plecode { get; set; }
        public string type { get; set; }
        public System.DateTime dateheure { get; set; }
        public string listeActes { get; set; }
        public bool envoye { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public long tickdateheure { get; set; }
    }
}
