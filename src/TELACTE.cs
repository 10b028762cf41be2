/*
 * SQLite row for one act in the catalogue, found by `Actecode` and copied field by field into
 * `ViewModelActes` items.
 */
using SQLite;

namespace DorneVel
{
    public class TELACTE
    {
        public TELACTE() { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Actecode { get; set; }
        public string ActeDesc { get; set; }
        public bool ActSaiQte { get; set; }
        public bool ActSaiMesure { get; set; }//bool
        public string Caction { get; set; }
    }

}
