/*
 * SQLite row for one act planned in an intervention: `IDPLAN` links it to `TELPLANNING`, and
 * `Numacte` to `TELACTE.Actecode`.
 */
using SQLite;

namespace DorneVel
{
    public class TELPLANACTE
    {
        public TELPLANACTE() { }
        [PrimaryKey, AutoIncrement]
        public int IDPLAACT { get; set; }
        public int IDPLAN { get; set; }
        public string Numacte { get; set; }
        public string Observations { get; set; }
        /// <summary>
        /// Shown by `ViewModelActesARealiser` as minutes.
        /// </summary>
        public int DureeTache { get; set; }
        public string Caction { get; set; }
    }

}
