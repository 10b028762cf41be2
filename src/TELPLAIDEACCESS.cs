/*
 * SQLite row of access details for an aide. `ViewModelFicheM` shows `FMindications` and
 * `FMclescode`.
 */
using SQLite;

namespace DorneVel
{
    public class TELPLAIDEACCESS
    {
        public TELPLAIDEACCESS() { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string FMaide { get; set; }
        public string FMindications { get; set; }
        public string FMclescode { get; set; }
    }

}
