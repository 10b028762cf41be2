/*
 * SQLite row holding a notification count for a type string, read by `ViewModelHome` by that type.
 */
using SQLite;

namespace DorneVel
{
    public class SaveNotifications
    {
        public SaveNotifications()
        {
        }
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string type { get; set; }
        public int nbNotif { get; set; }
    }
}
