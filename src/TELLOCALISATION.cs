/*
 * SQLite row for one position fix tied to an aidant code, with its timestamp. `Envoye` records
 * whether the row has already been transmitted.
 */
using System;
using SQLite;

namespace DorneVel
{
    public class TELLOCALISATION
    {
        public TELLOCALISATION()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Placode { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime DateHeure { get; set; }
        public bool Envoye { get; set; }
    }
}
