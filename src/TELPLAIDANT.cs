/*
 * SQLite row for one aidant. `ViewModelHome` finds it by code and shows `PLANomPrenom`.
 */
using SQLite;

namespace DorneVel
{
    public class TELPLAIDANT
    {
        public TELPLAIDANT() { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string PLACode { get; set; }
        public string PLANomPrenom { get; set; }
        public string Fonction { get; set; }
        public string Caction { get; set; }
    }
}
