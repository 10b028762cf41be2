/*
 * SQLite row for one planned intervention between an aidant and an aide. Its `IDPLAN` selects the
 * `TELPLANACTE` rows. The start is kept as a `DateTime` and also as separate tick counts.
 */
using System;
using SQLite;

namespace DorneVel
{
    public class TELPLANNING
    {
        public TELPLANNING() { }
        [PrimaryKey, AutoIncrement]
        public int IDPLAN { get; set; }
        public string Placode { get; set; }
        public string Plecode { get; set; }
        public DateTime DateDeb { get; set; }
        public long tickJour { get; set; }
        public long tickdatedeb { get; set; }
        public long tickdatefin { get; set; }
        public int DureePrest { get; set; }
        public string Couleur { get; set; }
        public string Caction { get; set; }
    }

}
