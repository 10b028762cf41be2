/*
 * SQLite row with a single text value, `ferme`.
 */
using SQLite;

namespace DorneVel
{
    public class Telblok
    {
        public Telblok()
        {
        }
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string ferme { get; set; }
    }
}
