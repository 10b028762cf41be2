/*
 * SQLite row of technical notes for an aide, with the sheet's update and synchronisation
 * timestamps.
 */
using System;
using SQLite;

namespace DorneVel
{
    public class TELPLAIDEINFO
    {
        public TELPLAIDEINFO() { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string FMaide { get; set; }
        public DateTime FMdateMAJ { get; set; }
        public DateTime FMsynchro { get; set; }
        public string FMinfotech { get; set; }
    }

}
