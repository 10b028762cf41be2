/*
 * SQLite row pairing an act code and label with a quantity.
 */
using SQLite;

namespace DorneVel
{
    public class TableActe
    {
        public TableActe()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string code { get; set; }
        public int qte { get; set; }
        public string libelle { get; set; }

    }
}
