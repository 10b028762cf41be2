/*
 * Keeps the app's local SQLite data through one sqlite-net connection, opened and given its tables
 * by the constructor, so an instance must be built before any other member is used. Every other
 * method goes through the public database field. Most of them run one parameterised query, then a
 * Delete, Insert, Update or raw UPDATE command on the row it found. DateTime values are also
 * stored as tick columns (tickDateMsg, tickdatedeb, tickdatefin, tickdateheure), and the purge and
 * planning-window queries compare those longs. Many lookup-then-change methods expect the row to
 * exist and throw when it does not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

namespace DorneVel
{
	public class ClassDataBD
	{
		/// <summary>
		/// Static, so all instances share it, but GetItem is the only method in this class that
		/// takes it.
		/// </summary>
		static object locker = new object ();

		/// <summary>
		/// Recomputed on each read by joining the Personal special folder with the fixed file name,
		/// so every instance opens the same file.
		/// </summary>
		public string cheminbdd {
			get {
				var sqliteFilename = "LorralioSQLite.db3";
				string libraryPath = Environment.GetFolderPath (Environment.SpecialFolder.Personal); // Documents folder
				var path = System.IO.Path.Combine (libraryPath, sqliteFilename);
				return path;
			}
		}

		public SQLite.SQLiteConnection database;

		public ClassDataBD ()
		{
			// The flags open the file for read/write and create it if missing, and FullMutex puts
			// SQLite in serialized threading mode; the final true makes sqlite-net store DateTime
			// as ticks, so date columns sort and compare chronologically.
			database = new SQLiteConnection (cheminbdd, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
			// Each CreateTable call runs on every construction and creates the table when it is
			// absent, so a fresh install gets its full schema before any query.
			database.CreateTable<TelConfig> ();
			database.CreateTable<TELCONTACT> ();
			database.CreateTable<TELACTE> ();
			database.CreateTable<TELMsg> ();
			database.CreateTable<TELPLAIDANT> ();
			database.CreateTable<TELPLAIDE> ();
			database.CreateTable<TELPLANACTE> ();
			database.CreateTable<TELPLANNING> ();
			database.CreateTable<TELPointage> ();
			database.CreateTable <Telws> ();
			database.CreateTable<TELMotifRappel> ();
			database.CreateTable<TELPLAIDEACCESS> ();
			database.CreateTable<TELPLAIDEINFO> ();
			database.CreateTable<SaveNotifications> ();
			database.CreateTable<Telblok> ();
		}
		/******* FIN CREATION DES BASES *******/

		//TABLE ACTE

		public TELACTE GetItem (string code)
		{
			// Returns the first TELACTE whose Actecode equals the code, or null when none does.
			lock (locker) {
				return database.Table<TELACTE> ().FirstOrDefault (x => x.Actecode == code);
			}
		}

		public IEnumerable<TELACTE> Getactes ()
		{
			// ToList materialises the whole table, so callers get a snapshot that later inserts or
			// deletes do not change.
			return (from t in database.Table<TELACTE> ()
                    select t).ToList ();
		}

		/// <summary>
		/// Turns a bool into the text "1" or "0" for the raw UPDATE commands below, which bind
		/// parameters directly instead of going through the mapped object.
		/// </summary>
		static string rtstringbool (bool value)
		{
			if (value == true) {
				return "1";
			} else
				return "0";

		}


		/// <summary>
		/// Purges old history with two separate cutoffs. With nbjours = 30 and nbjourPL = 7,
		/// messages older than 30 days are removed and pointages older than 7 days are removed. A
		/// message goes only if Lu is true and a pointage only if envoye is true, so unread
		/// messages and unsent pointages survive.
		/// </summary>
		public void delhisto (int nbjours, int nbjourPL)
		{
			DateTime dateRech = DateTime.Now.AddDays (-nbjours);
			DateTime dateRech2 = DateTime.Now.AddDays (-nbjourPL);

			// A row whose tick column is 0 also matches, so a record saved with a default date is
			// purged whatever the cutoff.
			string sql = "select * from TELMSG where ( tickDateMsg < ? or tickDateMsg = ?) and lu = ?";
			// Rows are deleted one by one, by primary key, while the query result is iterated.
			foreach (TELMsg c in database.Query<TELMsg> (sql, dateRech.Ticks, 0, true)) {
				database.Delete<TELMsg> (c.ID);
			}
			sql = "select * from TELPointage where (tickdateheure < ? or tickdateheure = ? ) And envoye = ?";
			foreach (TELPointage c in database.Query<TELPointage> (sql, dateRech2.Ticks, 0, true)) {
				database.Delete<TELPointage> (c.ID);
			}
		}

		/// <summary>
		/// The first four deletes are wrapped so that an error on one of them does not stop the
		/// rest. The unguarded deletes after them let an exception escape. TELMsg, TELPointage,
		/// Telws, SaveNotifications and Telblok are left as they are.
		/// </summary>
		public void delall ()
		{
			try{
				database.DeleteAll<TableActe>();
			}catch (Exception){
			}
			try {
				database.DeleteAll<TelConfig> ();
			} catch (Exception) {
			}

			try {
				database.DeleteAll<TELCONTACT> ();
			} catch (Exception) {
			}

			try {
				database.DeleteAll<TELPLAIDANT> ();
			} catch (Exception) {
			}

			database.DeleteAll<TELPLAIDE> ();
			database.DeleteAll<TELACTE> ();
			database.DeleteAll<TELMotifRappel> ();
			database.DeleteAll<TELPLANNING> ();
			database.DeleteAll<TELPLANACTE> ();
			database.DeleteAll<TELPLAIDEACCESS> ();
			database.DeleteAll<TELPLAIDEINFO> ();
			
		}

		//Table Telblok

		public string getblok ()
		{
			// The first Telblok row's ferme value is returned. With no row, or on any exception,
			// the result is "OUI", so callers always get a string.
			try {
				var productQuery = "select * from Telblok";
				var a = database.Query<Telblok> (productQuery).FirstOrDefault ();
				string ferme;
				if (a != null) {
					ferme = a.ferme;
				} else
					ferme = "OUI";
				return ferme;
			} catch (Exception) {
				return "OUI";
			}
		}

		public void initblok ()
		{
			// Clearing the table before the insert leaves exactly one Telblok row, which is the
			// row getblok reads. deblok follows the same pattern with "NON".
			database.DeleteAll<Telblok> ();
			Telblok T = new Telblok ();
			T.ferme = "OUI";
			database.Insert (T);
		}

		public void deblok ()
		{
			database.DeleteAll<Telblok> ();
			Telblok T = new Telblok ();
			T.ferme = "NON";
			database.Insert (T);
		}

		public SaveNotifications GetSaveNotification (string type)
		{
			SaveNotifications a;
			var productQuery = "Select * from SaveNotifications where type = ?";
			try {
				// On any query error the exception is swallowed and the method returns null, the
				// same as when no row matches.
				a = database.Query<SaveNotifications> (productQuery, type).FirstOrDefault ();
			} catch {
				a = null;
			}
			return a;
		}

		public void updateNotif (int nbnotif, string type) {
			var productQuery = "Select * from SaveNotifications where type = ?";
			// Adds to the stored count rather than replacing it: with nbNotif 3 and nbnotif 2 the
			// row ends at 5. A SaveNotifications row for the type must already exist, or n is null
			// and the next line throws.
			SaveNotifications n = database.Query<SaveNotifications>(productQuery, type).FirstOrDefault();
			int id = n.ID;
			int nb = n.nbNotif;

			var request = "UPDATE SaveNotifications SET nbnotif = ? where ID = ?";
			var command = database.CreateCommand(request, nb+nbnotif, id);
			command.ExecuteNonQuery();
		}


        public void updateTempCodeAidant(string tempcodeaidant) {
            var productQuery = "Select * from TelConfig";
            // Targets the first TelConfig row, the same one GetTelConfig returns; an empty table
            // makes this line throw.
            int id = database.Query<TelConfig>(productQuery).FirstOrDefault().ID;

            var request = "UPDATE TelConfig SET tempcodeaidant = ? where ID = ?";
            var command = database.CreateCommand(request, tempcodeaidant, id);
            command.ExecuteNonQuery();
        }

		public void delNotif (string type) 
		{
			var productQuery = "select * from SaveNotifications where type = ?";

			// Only the first matching row is deleted, so any duplicates of the type remain.
			var a = database.Query<SaveNotifications> (productQuery, type).FirstOrDefault ();
			if (a != null) {
				int id = a.ID;
				database.Delete<SaveNotifications> (id);
				}
		}

		public void delactesPlan (int idplan)
		{
			// The column is written here as idplan; SQLite column names are case-insensitive, so
			// this matches the IDPLAN used elsewhere.
			var productQuery = "Select * from TELPLANACTE where idplan = ?";
			foreach (TELPLANACTE c in database.Query<TELPLANACTE> (productQuery, idplan)) {
				int ID = c.IDPLAACT;
				database.Delete<TELPLANACTE> (ID);
			}
		}

		/// <summary>
		/// The cutoff is midnight of the day nbjours before ajd. With nbjours 2, only plannings
		/// starting before the start of that day are removed. Each removed planning also has its
		/// TELPLANACTE rows deleted through delactesPlan, so no acts are left pointing at a missing
		/// plan.
		/// </summary>
		public void delOldPlan (DateTime ajd, int nbjours)
		{
			ajd = ajd.AddDays (-nbjours);
			var tickAjd = ajd.Date.Ticks;

			string sql = "select * from TELPLANNING where tickdatedeb < ?";

			foreach (TELPLANNING c in database.Query<TELPLANNING> (sql, tickAjd)) {
				int iD = c.IDPLAN;
				database.Delete<TELPLANNING> (iD);
				delactesPlan (iD);
			}
		}

		public void delClients ()
		{
			database.DeleteAll<TELPLAIDE> ();
		}

		/// <summary>
		/// Expects a TELPLAIDANT row with this code. With none, a is null and reading a.ID throws.
		/// Otherwise it returns 1. supprunclient and suppruncontact follow the same pattern.
		/// </summary>
		public int supprunplaidant (string placode)
		{	
			var productQuery = "select * from TELPLAIDANT where PLACode = ?";

			var a = database.Query<TELPLAIDANT> (productQuery, placode).FirstOrDefault ();
			database.Delete<TELPLAIDANT> (a.ID);

			return 1;
		}

		public int supprunclient (string plecode)
		{
			var productQuery = "select * from TELPLAIDE where PLECode = ?";

			var a = database.Query<TELPLAIDE> (productQuery, plecode).FirstOrDefault ();
			database.Delete<TELPLAIDE> (a.ID);

			return 1;
		}

		public int suppruncontact (string nomprenom, string plecode)
		{	var productQuery = "select * from TELCONTACT where Plecode = ? and NomPrenomContact = ?";

			var a = database.Query<TELCONTACT> (productQuery, plecode, nomprenom).FirstOrDefault ();
			database.Delete<TELCONTACT> (a.ID);

			return 1;
		}

		public int supprunmotif (string id)
		{
			// int.Parse throws FormatException on a non-numeric id, before any delete.
			database.Delete<TELMotifRappel> (int.Parse (id));

			return 1;
		}

		public int supprunetache (string id , string code)
		{
			// Any error, whether an unparsable id or no matching act, makes the method return 0
			// without deleting anything; 1 means an act was removed.
			try
			{
				var productQuery = "select * from TELPLANACTE where IDPLAN = ? and Numacte=?";
				var a = database.Query<TELPLANACTE> (productQuery, int.Parse (id), code).FirstOrDefault ();

				this.database.Delete<TELPLANACTE>(a.IDPLAACT);
			}
			catch (Exception)
			{
				return 0;
			}
			return 1;
		}

		public int supprunplan (string placode, string plecode, DateTime dateprest)
		{
			var productQuery = "select * from TELPLANNING where placode = ? and plecode=? and tickdatedeb=?";

			// The match on tickdatedeb is exact, so dateprest must carry the same ticks that were
			// stored when the planning was inserted.
			var a = database.Query<TELPLANNING> (productQuery, placode, plecode, dateprest.Ticks).FirstOrDefault ();
			database.Delete<TELPLANNING> (a.IDPLAN);
			var productQuery2 = "select * from TELPLANACTE where IDPLAN = ?";

			// The planning's acts are deleted after the planning itself, using the IDPLAN read
			// from the row already fetched.
			foreach (TELPLANACTE b in database.Query<TELPLANACTE> (productQuery2, a.IDPLAN)) {
				database.Delete<TELPLANACTE> (b.IDPLAACT);
			}
			return 1;
		}

		public int updatetelcontact (string Nomprenom, string tel1, string tel2, string typecontact, string plecode)
		{
			var productQuery = "select * from TELCONTACT where Plecode = ? and NomPrenomContact = ?";

			// Looks first for the contact under this plecode and name. If that fails it falls back
			// to any contact with the name, so the update can move a contact to the given plecode.
			var a = database.Query<TELCONTACT> (productQuery, plecode, Nomprenom).FirstOrDefault ();

			int id = a?.ID ?? 0;
			if (a == null) {
				var productQuery2 = "select * from TELCONTACT where NomPrenomContact = ?";

				var d = database.Query<TELCONTACT> (productQuery2, Nomprenom).FirstOrDefault ();

				id = d.ID;
			}
			// FirstLetter is refreshed from the new name; an empty name makes Substring throw.
			string firstletter = Nomprenom.Substring (0, 1);

			var request = "UPDATE TELCONTACT SET NomPrenomContact = ?, Telephone1 = ? , Telephone2= ? , TypeContact=? , Plecode=? , FirstLetter=? WHERE ID= ?";
			var command = database.CreateCommand (request, Nomprenom, tel1, tel2, typecontact, plecode, firstletter, id.ToString ());
			command.ExecuteNonQuery ();

			return 1;

		}

		public int updatetelplaideinfo (string client, string infotech)
		{
			var productQuery = "select * from TELPLAIDEINFO where FMaide = ?";
			var a = database.Query<TELPLAIDEINFO> (productQuery, client).FirstOrDefault ();

			// Apostrophes become spaces, so "l'eau" is stored as "l eau". Both the update and sync
			// stamps are set to now before Update writes the row back by its primary key.
			a.FMinfotech = infotech.Replace ("'", " ");
			a.FMdateMAJ = DateTime.Now;
			a.FMsynchro = DateTime.Now;
			this.database.Update (a);

			return 1;
		}

		public int updatetelplaideinfodemande (string client)
		{
			// Errors are swallowed, including the null row when no info exists for the client, so
			// the method reports 1 whether or not a row was stamped.
			try{
				var productQuery = "select * from TELPLAIDEINFO where FMaide = ?";
				var a = database.Query<TELPLAIDEINFO> (productQuery, client).FirstOrDefault ();

				a.FMsynchro = DateTime.Now;
				this.database.Update (a);
			}catch(Exception){
			}
			return 1;
		}

		public int updatetelmotifs (int idcodemotif, int ordre, string motif, string typemotif)
		{
			var productQuery = "select * from TELMotifRappel where ID = ?";

			// The row is looked up by ID and its own ID is then reused for the UPDATE, so a
			// missing motif makes a.ID throw before anything is written.
			var a = database.Query<TELMotifRappel> (productQuery, idcodemotif).FirstOrDefault ();

			int id = a.ID;
			var request = "UPDATE TELMotifRappel SET OrdreMotif = ?, SujetDesc = ?, TypeMotif = ?  WHERE ID= ?";
			var command = database.CreateCommand (request, ordre.ToString(), motif, typemotif, id.ToString ());
			command.ExecuteNonQuery ();

			return 1;

		}

		public int updatetelaideaccess (string idplecode, string indic, string cles)
		{
			var productQuery = "select * from TELPLAIDEACCESS where FMaide = ?";

			// Only the first TELPLAIDEACCESS row for this aide is updated.
			var a = database.Query<TELPLAIDEACCESS> (productQuery, idplecode).FirstOrDefault ();

			int id = a.ID;
			var request = "UPDATE TELPLAIDEACCESS SET FMindications = ?,FMclescode=?  WHERE ID= ?";
			var command = database.CreateCommand (request, indic, cles, id.ToString ());
			command.ExecuteNonQuery ();

			return 1;

		}

		public int updatetelsalarie (string Nomprenom, string placode)
		{
			var productQuery = "select * from TELPLAIDANT where PLACode = ?";

			// The row is found by its current PLACode and the same code is written back, so only
			// the name really changes.
			var a = database.Query<TELPLAIDANT> (productQuery, placode).FirstOrDefault ();

			int id = a.ID;
			string firstletter = Nomprenom.Substring (0, 1);

			var request = "UPDATE TELPLAIDANT SET PLANomPrenom = ?, PLACode = ? WHERE ID= ?";
			var command = database.CreateCommand (request, Nomprenom, placode, id.ToString ());
			command.ExecuteNonQuery ();

			return 1;

		}

		public int cherchesal (string placode)
		{
			var productQuery = "select * from TELPLAIDANT where PLACode = ?";

			var a = database.Query<TELPLAIDANT> (productQuery, placode).FirstOrDefault ();

			// Returns 1 when an aidant with this code exists and 0 when none does.
			if (a == null)
				return 0;
			else
				return 1;
		}

        public void updatePlan (int id)
        {

            var request = "UPDATE TELPLANNING SET Couleur = ? WHERE IDPLAN = ?";
            // Writes Couleur as "0" on the one planning identified by IDPLAN.
            var command = database.CreateCommand(request, "0", id);
            command.ExecuteNonQuery();

        }

		public int updatetelclient (string Nomprenom, string plecode, string ad1, string ad2, string ad3, string cp, string ville)
		{
			// The client is located by PLECode, which is also rewritten with the same value along
			// with the name and address fields.
			var productQuery = "select * from TELPLAIDE where PLECode = ?";

			var a = database.Query<TELPLAIDE> (productQuery, plecode).FirstOrDefault ();

			int id = a.ID;
			string firstletter = Nomprenom.Substring (0, 1);

			var request = "UPDATE TELPLAIDE SET PLENomPrenom = ?, PLECode = ?, PLeAd1 = ? , PLeAd2 = ? , PLeAd3 = ?,PLeCP = ?,PLeVill = ? WHERE ID= ?";
			var command = database.CreateCommand (request, Nomprenom, plecode, ad1, ad2, ad3, cp, ville, id.ToString ());
			command.ExecuteNonQuery ();

			return 1;

		}

		public int updatetelacte (string actecode, string actedesc, bool actsaiqte, bool actsaimesure)
		{
			var productQuery = "select * from TELACTE where Actecode = ?";

			var a = database.Query<TELACTE> (productQuery, actecode).FirstOrDefault ();

			int id = a.ID;
			// The two flags are sent as "1" or "0" text because this path uses a raw UPDATE
			// instead of the mapped TELACTE object.
			string saiqte = rtstringbool (actsaiqte);
			string saimesure = rtstringbool (actsaimesure);
			var request = "UPDATE TELACTE SET Actecode = ?, ActeDesc = ?,ActSaiQte=?,ActSaiMesure=? WHERE ID= ?";
			var command = database.CreateCommand (request, actecode, actedesc, saiqte, saimesure, id.ToString ());
			command.ExecuteNonQuery ();

			return 1;

		}

		//Table messages

		public int updatemessage (int mondidrec)
		{

			// Marks one message as sent, setting Emis to "1", which takes it out of getMsgtosend.
			var request = "UPDATE TELMsg SET Emis = ? WHERE ID= ?";
			var command = database.CreateCommand (request, "1", mondidrec.ToString ());
			command.ExecuteNonQuery ();

			return 1;
		}

		public int updatemessagetousalu (string monsal)
		{
			// With no WHERE clause, every TELMsg row is marked read, whatever its placode.
			var request = "UPDATE TELMsg SET Lu =? ";
			var command = database.CreateCommand (request, rtstringbool(true));
			command.ExecuteNonQuery ();
			return 1;
		}

		public int updatepointage (int mondidrec)
		{

			// Sets envoye to "1" on one pointage; delhisto can purge that row once it passes the
			// pointage cutoff.
			var request = "UPDATE TELPointage SET envoye = ? WHERE ID= ?";
			var command = database.CreateCommand (request, "1", mondidrec.ToString ());
			command.ExecuteNonQuery ();

			return 1;
		}

		//TABLE ACTE

		public int supprunacte (string actecode)
		{
			// Only the first act with this code is deleted; with none, a is null and a.ID throws.
			var productQuery = "select * from TELACTE where Actecode = ?";

			var a = database.Query<TELACTE> (productQuery, actecode).FirstOrDefault ();

			database.Delete<TELACTE> (a.ID);

			return 1;
		}

		/******* FIN DELETE ********/


		/******* GET ********/


		/**** GET CONFIGURATION ****/

		public TelConfig GetTelConfig ()
		{
			// Returns the first configuration row, or null on an empty table; getJoursDeTravail
			// reads MessHisto from it.
			return database.Table<TelConfig> ().FirstOrDefault ();
		}
		/**** GET ASSOCIATION ****/
		public Telws gettelws ()

		{
			// Returns the first Telws row or null; updatetelws edits that same first row.
			return database.Table<Telws> ().FirstOrDefault ();
		}

		/**** GET CONFIDENTIALITES ****/
		public TELPLAIDEACCESS gettelplaideaccess (string codeaide)
		{
			// First throws InvalidOperationException when the aide has no access row;
			// gettelplaideInfo behaves the same for the info table.
			var productquery = "select * from TELPLAIDEACCESS where FMaide = ?";

			return database.Query<TELPLAIDEACCESS> (productquery, codeaide).First ();
		}

		public TELPLAIDEINFO gettelplaideInfo (string codeaide)
		{
			var productquery = "select * from TELPLAIDEINFO where FMaide = ?";

			return database.Query<TELPLAIDEINFO> (productquery, codeaide).First ();
		}



		/**** INSERT des choses ****/


		public void insertws (string mastruct, string webserv, string tnom)
		{
			// Each call adds a new row, and gettelws only ever returns the first one.
			Telws ts = new Telws ();
			ts.codestruct = mastruct;
			ts.NomStruct = tnom;
			ts.WebService = webserv;
			this.database.Insert (ts);
		}

		public void insertLoca (string placode, double latitude, double longitude , DateTime dateh , bool envoye)
		{
			// Builds one location record from the given values and inserts it as a new row.
			TELLOCALISATION loc = new TELLOCALISATION ();
			loc.Placode = placode;
			loc.DateHeure = dateh;
			loc.Latitude = latitude;
			loc.Longitude = longitude;
			loc.Envoye = envoye;

			database.Insert (loc);
		}

		public int updatetelws (string asso)
		{
			var productQuery = "select * from Telws";

			var a = database.Query<Telws> (productQuery).FirstOrDefault ();

			// Apostrophes in the name become spaces before the first Telws row is written back.
			a.NomStruct = asso.Replace ("'", " ");
			this.database.Update (a);

			return 1;

		}

		public void insertPTG (string placode, string plecode, string type, DateTime dateheure, string listeactes, bool envoye,double lat, double lon)
		{
			// tickdateheure is filled from dateheure so that recupLastPtg and the delhisto purge
			// can order and filter by it.
			TELPointage Ptg = new TELPointage ();
			Ptg.Placode = placode;
			Ptg.Plecode = plecode;
			Ptg.type = type;
			Ptg.dateheure = dateheure;
			Ptg.tickdateheure = dateheure.Ticks;
			Ptg.listeActes = listeactes;
			Ptg.envoye = envoye;
			Ptg.latitude = lat;
			Ptg.longitude = lon;
			this.database.Insert (Ptg);
		}

		public int inserttelcontact (string nomprenom, string tel1, string tel2, string typecontact, string plecode)
		{
			TELCONTACT contact = new TELCONTACT ();
			contact.NomPrenomContact = nomprenom;
			contact.Telephone1 = tel1;
			contact.Telephone2 = tel2;
			contact.TypeContact = typecontact;
			contact.Plecode = plecode;
			// FirstLetter holds the first character of the name; an empty name makes Substring
			// throw.
			contact.FirstLetter = nomprenom.Substring (0, 1);

			this.database.Insert (contact);

			return 1;

		}

		public void insertActes (String ActeCode, String ActeDesc, Boolean ActSaiQte, Boolean ActSaiMesur, String caction)
		{
			// Builds one act record from the arguments and inserts it as a new row.
			TELACTE Acte = new TELACTE ();
			Acte.Actecode = ActeCode;
			Acte.ActeDesc = ActeDesc;
			Acte.ActSaiQte = ActSaiQte;
			Acte.ActSaiMesure = ActSaiMesur;
			Acte.Caction = caction;
			this.database.Insert (Acte);
		}

		public void insertmessage (DateTime date, String sens, String txtmsg, bool typerappel, int motifrpl, bool emis, String userBO, bool lu, string codeaidant)
		{
			// Sets placode but leaves MotifMessage unset. tickDateMsg mirrors the date's ticks for
			// the delhisto purge.
			TELMsg message = new TELMsg ();
			message.DateMSG = date;
			message.tickDateMsg = date.Ticks;
			message.Sens = sens;
			message.TXTMessage = txtmsg;
			message.TypeRappel = typerappel;
			message.Emis = emis;
			message.MotifRappel = motifrpl;
			message.UserBO = userBO;
			message.Lu = lu;
			message.placode = codeaidant;
			this.database.Insert (message);
		}


		public void insertMsg (DateTime date, String sens, String txtmsg, bool typerappel, int motifrpl, bool emis, String userBO, bool lu, int motifmsg)
		{
			// Same as insertmessage except that it stores MotifMessage and does not set placode.
			TELMsg message = new TELMsg ();
			message.DateMSG = date;
			message.tickDateMsg = date.Ticks;
			message.Sens = sens;
			message.TXTMessage = txtmsg;
			message.TypeRappel = typerappel;
			message.Emis = emis;
			message.MotifRappel = motifrpl;
			message.UserBO = userBO;
			message.Lu = lu;
			message.MotifMessage = motifmsg;
			this.database.Insert (message);
		}

		public IEnumerable<TELMotifRappel> getTypeRappel ()
		{
			// Motifs of type 'r' are returned in OrdreMotif order; getMotifMsg does the same for
			// type 'm'.
			var productQuery = "select * from TELMotifRappel where TypeMotif = 'r' order by OrdreMotif";
			return database.Query<TELMotifRappel> (productQuery);
		}

		public IEnumerable<TELMotifRappel> getMotifMsg ()
		{
			var productQuery = "select * from TELMotifRappel where TypeMotif = 'm' order by OrdreMotif";
			return database.Query<TELMotifRappel> (productQuery);
		}

		public void inserttyperappel (int id, string desc)
		{
			TELMotifRappel motif = new TELMotifRappel ();
			// The ID is taken from the caller rather than generated.
			motif.ID = id;
			motif.SujetDesc = desc;
			this.database.Insert (motif);
		}

		public void insertMsg (string placode, DateTime date, String sens, String txtmsg, bool typerappel, bool emis, String userBO, bool lu)
		{
			TELMsg message = new TELMsg ();
			message.DateMSG = date;
			message.tickDateMsg = date.Ticks;
			message.Sens = sens;
			message.TXTMessage = txtmsg;
			message.TypeRappel = typerappel;
			message.Emis = emis;
			message.UserBO = userBO;
			message.Lu = lu;
			message.placode = placode;

			this.database.Insert (message);
		}
		// INSERTION PLAIDE
		public void insertPlAide (string plecode, string nomprenom, string adr1, string adr2, string adr3, string Cp, string ville)
		{
			// Copies the client's code, name and address fields onto a new row and inserts it.
			TELPLAIDE plaide = new TELPLAIDE ();
			plaide.PLECode = plecode;
			plaide.PLENomPrenom = nomprenom;
			plaide.PleAd1 = adr1;
			plaide.PleAd2 = adr2;
			plaide.PleAd3 = adr3;
			plaide.PleCP = Cp;
			plaide.PleVill = ville;

			this.database.Insert (plaide);
		}
		//INSERTION PLAIDANT 
		public void insertPlaidant (string Placode, string planomprenom, string fonction, string caction)
		{
			// Copies the aidant's code, name, function and action onto a new row and inserts it.
			TELPLAIDANT salarie = new TELPLAIDANT ();
			salarie.PLACode = Placode;
			salarie.PLANomPrenom = planomprenom;
			salarie.Fonction = fonction;
			salarie.Caction = caction;
			this.database.Insert (salarie);
		}

		// INSERTION PLANACTE
		public void insertTelPlanacte (int IDplan, string numacte, string obs, int dureetache, string caction)
		{
			// IDPLAN links the act to its planning; delactesPlan, supprunplan and
			// GetActesPourInter all select acts by this value.
			TELPLANACTE planacte = new TELPLANACTE ();
			planacte.IDPLAN = IDplan;
			planacte.Numacte = numacte;
			planacte.Observations = obs;
			planacte.DureeTache = dureetache;
			planacte.Caction = caction;

			this.database.Insert (planacte);
		}

		//INSERTION CONFIGURATION
		public void delconf ()
		{
			// Removes every TelConfig row; delTelConf does the same.
			database.DeleteAll<TelConfig> ();
		}

		public bool rtbool (string val)
		{
			// Spacing and letter case are ignored, so " True " gives true; any other text gives
			// false, and null throws.
			if (val.Trim ().ToLower () == "true")
				return true;
			else
				return false;
		}

		public void insertTelConfig (string Placode, bool FinUniquement, string NFCouQR, bool AffacteDebut, bool AffacteFin, int PlNbAvant, bool TelTout, int DureeTel, bool SMS, int DelaiSynchro, int MessHisto, bool RaZaFaire, bool StopTel, bool partiel , string tempcodeaidant , int locgps ,int detclient , bool motifmsg, int delaifininter, bool mesureacte, bool planningbenef)
		{
			// Copies every argument onto a new TelConfig row; nothing here removes older rows
			// first.
			TelConfig tel = new TelConfig ();
			tel.CodeAidant = Placode; 
			tel.FinUniquement = FinUniquement; 
			tel.NFCouQR = NFCouQR; 
			tel.AffacteDebut = AffacteDebut;
			tel.AffacteFin = AffacteFin;
			tel.PlNbAvant = PlNbAvant;
			tel.TelTout = TelTout;
			tel.DureeTel = DureeTel;
			tel.SMS = SMS;
			tel.DelaiSynchro = DelaiSynchro;
			tel.MessHisto = MessHisto;
			tel.RaZaFaire = RaZaFaire;
			tel.Partiel = partiel;
			tel.StopTel = StopTel;
			tel.TempCodeAidant = tempcodeaidant;
			tel.LocalisationGPS = locgps;
			tel.DetailClient = detclient;
			tel.MotifMsg = motifmsg;
			tel.DelaiFinInter = delaifininter;
			tel.MesureActe = mesureacte;
			tel.PlanningBenef = planningbenef;

			this.database.Insert (tel);
		}
		//INSERTION PLANNING
		public void insertPlanning (String Plecode, String placode, DateTime datedeb, long tick, int duree, String caction)
		{

			// tickdatedeb comes from the tick argument, not from datedeb, while tickdatefin is
			// derived from datedeb. With duree 90, tickdatefin is 90 minutes after datedeb.
			TELPLANNING plan = new TELPLANNING ();
			plan.Plecode = Plecode;
			plan.Placode = placode;
			plan.DateDeb = datedeb; 
			plan.tickdatefin=datedeb.AddMinutes(duree).Ticks; 
			plan.tickdatedeb = tick;
			plan.DureePrest = duree;
			plan.Caction = caction;
			this.database.Insert (plan);
		}

		public void delplan ()
		{
			database.DeleteAll<TELPLANNING> ();
		}

		public void delTelConf ()
		{
			database.DeleteAll<TelConfig> ();
		}

		public void delMsg (int ID)
		{

			database.Delete<TELMsg> (ID);
		}

		// GET Pointage à envoyer

		public IEnumerable<TELPointage> GetPointagetosend ()
		{
			// Selects pointages whose envoye column equals "0", the unsent ones; updatepointage
			// later marks them.
			var productQuery = "select * from TELPointage where envoye = ?";

			return database.Query<TELPointage> (productQuery, "0");
		}

		public IEnumerable<TELPLANACTE> GetActesPourInter (int IDPLAN)
		{
			// Returns every act attached to the given planning ID.
			var productQuery = "select * from TELPLANACTE where IDPLAN = ?";

			return database.Query<TELPLANACTE> (productQuery, IDPLAN);
		}

		public IEnumerable<TELPLANNING> getPlanning (string placode, DateTime dated)
		{

			// The window runs from dated up to one day later, half-open, on tickdatedeb. If dated
			// carries a time of day, the window starts at that time rather than at midnight.
			var dated2 = dated.AddDays (1);
			var tickdeb = dated.Ticks;
			var tickfin = dated2.Ticks;

			return database.Query<TELPLANNING> ("select * from TELPLANNING " +
			" where placode=? and tickdatedeb >= ? and tickdatedeb < ? " +
			"order by tickdatedeb", placode, tickdeb, tickfin);

		}

        public IEnumerable<TELPLANNING> getJoursDeTravail(string placode)
        {

            // The look-back length comes from MessHisto in the configuration, counted back from
            // today's midnight; with no configuration row, GetTelConfig returns null and this line
            // throws.
            int NbJours = GetTelConfig().MessHisto;
            DateTime dated = DateTime.Now.Date.AddDays(-NbJours);
            var tickdeb = dated.Ticks;

            return database.Query<TELPLANNING>("select distinct tickJour " +
                " from TELPLANNING " +
               " where placode=? and tickJour >= ?", placode, tickdeb);

        }

        public TELPLANNING getFirstPlan (string placode, DateTime dated)
		{
			// Uses the same one-day window as getPlanning. First throws when the window holds no
			// planning; getLastPlan differs only in its descending order.
			var dated2 = dated.AddDays (1);
			var tickdeb = dated.Ticks;
			var tickfin = dated2.Ticks;

			return database.Query<TELPLANNING> ("select * from TELPLANNING " +
			" where placode=? and tickdatedeb >= ? and tickdatedeb < ? " +
				"order by tickdatedeb", placode, tickdeb, tickfin).First ();

		}
		public TELPLANNING getLastPlan (string placode, DateTime dated)
		{

			var dated2 = dated.AddDays (1);
			var tickdeb = dated.Ticks;
			var tickfin = dated2.Ticks;
			return database.Query<TELPLANNING> ("select * from TELPLANNING " +
			" where placode=? and tickdatedeb >= ? and tickdatedeb < ? " +
				"order by tickdatedeb desc", placode, tickdeb, tickfin).First ();

		}

		public void delPlanningETplanacte ()
		{
			database.DeleteAll<TELPLANNING> ();
			database.DeleteAll<TELPLANACTE> ();
		}

		/// <summary>
		/// The first query covers the full calendar day of dated, from midnight to midnight. When
		/// it finds exactly one planning for the pair, that planning is returned directly.
		/// </summary>
		public TELPLANNING GetPlanPourInterClient (string placode, string plecode, DateTime dated, string debfin)
		{
			//le DEBFIN est utilisé quand il n'y a pas de planning pour le binome aidant/aidé a la date du pointage.
			//Aidant et client free pour la période
			//en fonction du DEBFIN, on prend le planning le plus proche du début de la période ou le plus proche de la fin

			var dated2 = dated.AddDays (1);
			var tickdeb = dated.Date.Ticks;
			var tickfin = dated2.Date.Ticks;
			// Threshold one hour after dated. For a pointage at 10:00 it is 11:00, so plannings
			// starting or ending up to an hour later still qualify.
			var tickdebfindeplaj = dated.AddHours (1).Ticks ;

			var productQuery = "select * from TELPLANNING where placode = ? and plecode = ? and tickdatedeb >= ? and tickdatedeb < ? order by tickdatedeb desc";

			var plannings = database.Query<TELPLANNING> (productQuery, placode, plecode, tickdeb, tickfin);

			if (plannings.Count () == 1) {
				return plannings.First ();
			} else {
				// With "D", the latest planning of the day that starts before the threshold is
				// chosen. Otherwise it is the latest one whose end tick falls before the
				// threshold. In both branches First throws when nothing qualifies.
				if (debfin == "D") // si on cherche à l'arrivée
				{
					productQuery = "select * from TELPLANNING where (placode = ? and plecode = ? and tickdatedeb >= ? and tickdatedeb < ?) and tickdatedeb < ? order by tickdatedeb desc";
					plannings = database.Query<TELPLANNING> (productQuery, placode, plecode, tickdeb, tickfin,tickdebfindeplaj);
					return plannings.First ();
				} else // sinon au départ
				{
					productQuery = "select * from TELPLANNING where (placode = ? and plecode = ? and tickdatedeb >= ? and tickdatedeb < ?) and tickdatefin < ? order by tickdatedeb desc";
					plannings = database.Query<TELPLANNING> (productQuery, placode, plecode, tickdeb, tickfin,tickdebfindeplaj);
					return plannings.First ();
				}
			}
		}

		public TELPLANNING GetPlanPourInterClientunique (string placode, string plecode, DateTime dated)
		{
			//Aidant et client free pour la période

			var tickdeb = dated.Ticks;// sur pointage non debut ni fin -> meme date time pour debut et fin

			// The start ticks must match exactly, so only a planning whose start equals dated is
			// found; First throws otherwise.
			var productQuery = "select * from TELPLANNING where placode = ? and plecode = ? and tickdatedeb = ?  order by tickdatedeb desc";

			return database.Query<TELPLANNING> (productQuery, placode, plecode, tickdeb).First ();
		}

		public int comptemess (string codeaidant)
		{
			var productQuery = "select * from TELMsg where placode = ?";

			// All matching rows are loaded and then counted in memory.
			var a = database.Query<TELMsg> (productQuery, codeaidant);
			return a.Count ();

		}
		//compte les messages non lus
		public int comptemessnonlu ()
		{
			// Counts messages whose Lu is false across all aidants.
			return (from TELMSG in database.Table<TELMsg> ()
					where TELMSG.Lu.Equals (false)
					select TELMSG).Count ();
		}

		public IEnumerable<TELACTE> Getactes (string val)
		{
			var productQuery = "select * from TELACTE where Actecode  like ?";
			// A prefix match: "AB" becomes "AB%", so every act whose code starts with AB is
			// returned.
			return database.Query<TELACTE> (productQuery, val+"%");
		}
		//urgence
		public IEnumerable<TELCONTACT> getUrgence ()
		{
			// Contacts of type 'U'. getDetresse returns only the first contact of type 'D', or
			// null.
			var productQuery = "select * from TELCONTACT where TypeContact = 'U'";
			return database.Query<TELCONTACT> (productQuery);
		}

		public TELCONTACT getDetresse ()
		{
			var productQuery = "select * from TELCONTACT where TypeContact = 'D'";
			return database.Query<TELCONTACT> (productQuery).FirstOrDefault ();
		}

		//type S : structure

		public IEnumerable<TELCONTACT> getStructure ()
		{
			// getTelStruct runs the same 'S' query.
			var productQuery = "select * from TELCONTACT where TypeContact = 'S'";
			return database.Query<TELCONTACT> (productQuery);
		}

		public IEnumerable<TELPLAIDANT> getPlAidant ()
		{
			var productQuery = "select * from TELPLAIDANT order by PLACode";
			return database.Query<TELPLAIDANT> (productQuery);
		}

		public IEnumerable<TELCONTACT> getContacts ()
		{
			// Types 'C' and 'S' together; chercheContactParNom searches only type 'C'.
			var productQuery = "select * from TELCONTACT where TypeContact = 'C' or TypeContact = 'S'";
			return database.Query<TELCONTACT> (productQuery);
		}

		public IEnumerable<TELCONTACT> chercheContactParNom (string val)
		{
			var productQuery = "select * from TELCONTACT where  TypeContact = 'C' and NomPrenomContact like ?";
			// The value is wrapped in % on both sides, so a match anywhere in NomPrenomContact
			// counts.
			return database.Query<TELCONTACT> (productQuery, "%"+val+"%");
		}

		public IEnumerable<TELCONTACT> getTelStruct ()
		{
			var productQuery = "select * from TELCONTACT where TypeContact = 'S'";
			return database.Query<TELCONTACT> (productQuery);
		}

		//cherche client
		public TELPLAIDE cherchePlaide (string plecode)
		{
			// Returns null when no client matches; chercheClient runs the same lookup but throws.
			var productQuery = "Select * from TELPLAIDE where PLECode = ?";
			return database.Query<TELPLAIDE> (productQuery, plecode).FirstOrDefault ();
		}

		public IEnumerable<TELPLAIDE> listplaide ()
		{
			var productQuery = "Select * from TELPLAIDE ";
			return database.Query<TELPLAIDE> (productQuery);
		}

		public TELACTE GetActeByCodeActe (string actecode)
		{
			var productQuery = "select * from TELACTE where Actecode = ?";

			var a = database.Query<TELACTE> (productQuery, actecode).FirstOrDefault ();

			if (a == null)
			{
				// For an unknown code a placeholder act carrying the code is returned; it is not
				// saved.
				a = new TELACTE() {Actecode=actecode,ActeDesc="Acte non enregistré" };
			}
			return a;
		}

		public IEnumerable<TELMsg> getMsg (string placode)
		{
			var productQuery = "select * from TELMsg  where placode = ?  order by ID";
			return database.Query<TELMsg> (productQuery, placode);
		}

		public IEnumerable<TELMsg> getMsgrecu (string placode)
		{
			// Restricts to messages whose sens is 'R', in insertion (ID) order.
			var productQuery = "select * from TELMsg  where placode = ? and sens='R' order by ID";
			return database.Query<TELMsg> (productQuery, placode);
		}

		public int getPtgNonEnvoyes ()
		{
			var productQuery = "Select * from TELPointage where envoye = ?";
			// Counts pointages whose envoye is false.
			return database.Query<TELPointage> (productQuery, false).Count ();

		}

		public IEnumerable<TELMsg> getMsgtosend ()
		{
			// With the connection storing DateTime as ticks, ordering by DateMSG sends unsent
			// messages oldest first.
			var productQuery = "select * from TELMsg where Emis = 0 order by DateMSG";
			return database.Query<TELMsg> (productQuery);
		}

		public TELPLAIDE chercheClient (String plecode)
		{
			var productQuery = "select * from TELPLAIDE where PLECode=?";
			return database.Query<TELPLAIDE> (productQuery, plecode).First ();
		}

		public TELPointage recupLastPtg (String placode)
		{
			// Newest pointage first by tick, so the first row is the latest one; with no pointage
			// the method returns null.
			var productQuery = "select * from TELPointage where Placode = ? order by tickdateheure desc";
			var a = database.Query<TELPointage> (productQuery, placode);
			if (a.Count () != 0)
				return a.First ();
			else
				return null;
		}

		public TELPLAIDANT getAidantByPlacode (String placode)
		{
			var productQuery = "select * from TELPLAIDANT where PLACode=?";
			// Returns null when no aidant has this code.
			return database.Query<TELPLAIDANT> (productQuery, placode).FirstOrDefault ();
		}
	}
}
