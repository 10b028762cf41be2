// Stand-in for the office's SOAP web service proxy (weblorralio.Service1): the office's store is a folder of text files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace DorneVel.Droid.weblorralio
{
    public class Service1
    {
        // One lock for every instance: the app makes a new Service1 per pass, from several threads.
        private static readonly object storeLock = new object();

        /// <summary>The office's store: a folder, as a path or a file:// URI.</summary>
        public string Url { get; set; }

        // ---- methods that answer rows ----

        /// <summary>The phone's configuration: answered whole every time, nothing is moved.</summary>
        public string getconfigsalarie(string mastruct, string idphone, string codeaidant)
        {
            string folder = Folder();
            lock (storeLock)
            {
                return ReadText(Path.Combine(folder, "getconfigsalarie.txt"));
            }
        }

        public string getsalarie(string mastruct, string idphone) { return HandOver("getsalarie"); }
        public string getclient(string mastruct, string idphone) { return HandOver("getclient"); }
        public string getactes2(string mastruct, string idphone, string codeaidant) { return HandOver("getactes2"); }
        public string getcontact(string mastruct, string idphone, string codeaidant) { return HandOver("getcontact"); }
        public string getsmotifs2(string mastruct, string idphone, string codeaidant) { return HandOver("getsmotifs2"); }
        public string myplan(string mastruct, string idphone, string codeaidant) { return HandOver("myplan"); }
        public string myplansuppr(string mastruct, string idphone, string codeaidant) { return HandOver("myplansuppr"); }
        public string myplanact(string mastruct, string idphone, string codeaidant) { return HandOver("myplanact"); }
        public string myplanfmission(string mastruct, string idphone, string codeaidant) { return HandOver("myplanfmission"); }
        public string getmessage2(string mastruct, string idphone, string codeaidant) { return HandOver("getmessage2"); }

        /// <summary>Answers and hands over only the rows whose field 0 is the client asked for.</summary>
        public string myplanfmissionmodal(string mastruct, string idphone, string codeaidant, string client)
        {
            string folder = Folder();
            string wanted = (client ?? "").TrimEnd();
            lock (storeLock)
            {
                string txt = Path.Combine(folder, "myplanfmissionmodal.txt");
                List<string> given = new List<string>();
                List<string> kept = new List<string>();
                foreach (string row in Rows(ReadText(txt)))
                {
                    string field0 = row.Split('\t')[0].Replace("\n", "").TrimEnd();
                    if (field0 == wanted)
                        given.Add(row);
                    else
                        kept.Add(row);
                }
                if (given.Count == 0)
                    return "";
                AppendRows(Path.Combine(folder, "myplanfmissionmodal.sent"), given);
                File.WriteAllText(txt, JoinRows(kept));
                return JoinRows(given);
            }
        }

        // ---- methods that put handed-over rows back ----

        public void reinitmyplan(string mastruct, string idphone)
        {
            string folder = Folder();
            PutBack(folder, "myplan");
            PutBack(folder, "myplanact");
        }

        public void reinitmyclient(string mastruct, string idphone)
        {
            PutBack(Folder(), "getclient");
        }

        /// <summary>The phone has wiped its tables: everything handed over comes back, except messages and plan deletions.</summary>
        public void nettspec(string mastruct, string idphone)
        {
            string folder = Folder();
            string[] methods = { "getsalarie", "getclient", "getactes2", "getcontact", "getsmotifs2",
                                 "myplan", "myplanact", "myplanfmission", "myplanfmissionmodal" };
            foreach (string method in methods)
                PutBack(folder, method);
        }

        // ---- methods that send to the office ----

        public string sendmessage2(string mastruct, string idphone, string codeaidant, string dest, string message, bool typeRappel, int motifRappel)
        {
            Record("sendmessage2", mastruct, idphone, codeaidant, dest, message, typeRappel, motifRappel);
            return "Message(s) envoyé(s)";
        }

        public int sendpts2(string mastruct, string idphone, string placode, string plecode, string dateheure, string type, string listeActes, decimal lat, decimal lon)
        {
            Record("sendpts2", mastruct, idphone, placode, plecode, dateheure, type, listeActes, lat, lon);
            return 1;
        }

        public int sendpts(string mastruct, string idphone, string placode, string plecode, string dateheure, string type, string listeActes)
        {
            Record("sendpts", mastruct, idphone, placode, plecode, dateheure, type, listeActes);
            return 1;
        }

        public void infotel(string mastruct, string idphone, string codeaidant, string dateheure, double lat, double lon)
        {
            Record("infotel", mastruct, idphone, codeaidant, dateheure, lat, lon);
        }

        // ---- the store ----

        // The folder named by Url; an absent folder is an unreachable server.
        private string Folder()
        {
            string folder = Url;
            if (folder != null && folder.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                folder = new Uri(folder).LocalPath;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new WebException("Unable to connect to the remote server (" + Url + ")", WebExceptionStatus.ConnectFailure);
            return folder;
        }

        // Answers the whole .txt, then moves its rows to .sent.
        private string HandOver(string method)
        {
            string folder = Folder();
            lock (storeLock)
            {
                string txt = Path.Combine(folder, method + ".txt");
                string content = ReadText(txt);
                if (content.Length > 0)
                {
                    AppendRows(Path.Combine(folder, method + ".sent"), Rows(content));
                    File.WriteAllText(txt, "");
                }
                return content;
            }
        }

        // Rows of .sent go back in front of the rows still waiting in .txt; .sent is emptied.
        private static void PutBack(string folder, string method)
        {
            lock (storeLock)
            {
                string sent = Path.Combine(folder, method + ".sent");
                List<string> rows = Rows(ReadText(sent));
                if (rows.Count == 0)
                    return;
                string txt = Path.Combine(folder, method + ".txt");
                rows.AddRange(Rows(ReadText(txt)));
                File.WriteAllText(txt, JoinRows(rows));
                File.WriteAllText(sent, "");
            }
        }

        // Appends the arguments, joined by tab, as one "\n"-ended line.
        private void Record(string method, params object[] args)
        {
            string folder = Folder();
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < args.Length; i++)
            {
                if (i > 0)
                    line.Append('\t');
                line.Append(Convert.ToString(args[i], CultureInfo.InvariantCulture));
            }
            line.Append('\n');
            lock (storeLock)
            {
                File.AppendAllText(Path.Combine(folder, method + ".txt"), line.ToString());
            }
        }

        private static string ReadText(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        // Rows are the '\r'-separated pieces, text kept exactly (a leading '\n' stays); empty pieces are no rows.
        private static List<string> Rows(string text)
        {
            List<string> rows = new List<string>();
            foreach (string piece in text.Split('\r'))
            {
                if (piece.Length > 0)
                    rows.Add(piece);
            }
            return rows;
        }

        private static string JoinRows(List<string> rows)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string row in rows)
                sb.Append(row).Append('\r');
            return sb.ToString();
        }

        private static void AppendRows(string path, List<string> rows)
        {
            List<string> all = Rows(ReadText(path));
            all.AddRange(rows);
            File.WriteAllText(path, JoinRows(all));
        }
    }
}
