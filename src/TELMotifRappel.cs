/*
 * SQLite row for a callback reason. `ID` has no `AutoIncrement`, so the caller must set it.
 */
using SQLite;

namespace DorneVel
{
    public class TELMotifRappel
    {
        public TELMotifRappel() { }
        [PrimaryKey]
        public int ID { get; set; }
        public string SujetDesc { get; set; }
        public int OrdreMotif { get; set; }
        public string TypeMotif { get; set; }
    }
}
