/*
 * SQLite row giving the structure's code and name and the web service URL that the view models
 * call.
 */
using SQLite;

namespace DorneVel
{
    public class Telws
    {
        public Telws()
        {
        }
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string codestruct { get; set; }
        public string NomStruct { get; set; }
        public string WebService { get; set; }
    }
}
