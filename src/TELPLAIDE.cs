/*
 * SQLite row for one aide, keyed in use by `PLECode`, holding a name, a function and an address
 * split over three lines plus postcode and town.
 */
using SQLite;

namespace DorneVel
{
    public class TELPLAIDE
    {
        public TELPLAIDE() { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string PLECode { get; set; }
        public string PLENomPrenom { get; set; }
        public string Fonction { get; set; }
        public string PleAd1 { get; set; }
        public string PleAd2 { get; set; }
        public string PleAd3 { get; set; }
        public string PleCP { get; set; }
        public string PleVill { get; set; }
        
        public string Caction { get; set; }
    }

}
