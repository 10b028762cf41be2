/*
 * SQLite row for one message linked to an aidant code, with direction, callback flags, read and
 * sent states. The date is kept both as a `DateTime` and as a separate tick count, which the
 * writer must keep in step.
 */
using System;
using SQLite;


namespace DorneVel
{
    public class TELMsg
    {
        public TELMsg()
        { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string placode { get; set; }
        public DateTime DateMSG { get; set; }
        public string TXTMessage { get; set; }
        public string Sens { get; set; }
        public bool TypeRappel { get; set; }
        public int MotifRappel { get; set; }
        public bool Emis { get; set; }
        public string UserBO { get; set; }
        public bool Lu { get; set; }
        public long tickDateMsg { get; set; }
        public int MotifMessage { get; set; }

    }
}
