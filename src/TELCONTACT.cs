/*
 * SQLite row for one contact, with two phone numbers, a type and a code linking it to an aide.
 * `FirstLetter` is stored separately rather than derived here.
 */
using SQLite;

namespace DorneVel
{
    public class TELCONTACT
    {
        public TELCONTACT() { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string NomPrenomContact { get; set; }
        public string Telephone1 { get; set; }
        public string Telephone2 { get; set; }
        public string TypeContact { get; set; }
        public string Plecode { get; set; }
        public string FirstLetter { get; set; }
    }

}
