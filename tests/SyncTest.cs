/*
 * Drives the phone's synchronisation with the office, both whole and step by step. The office's
 * answers are set per web method with OfficeRows or as files under the Office directory, which is
 * also the service URL; deleting that directory makes every call fail. The setup tests scan tags
 * on a blank phone, and the forced and background tests go through the running app and its bound
 * service. The rule tests call Class1Myservice's do methods directly with a ClassDataBD and a
 * Service1 client. Each test then reads the local database back through a new ClassDataBD.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using DorneVel;
using DorneVel.Droid;
using DorneVel.Droid.weblorralio;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>The phone's configuration as the office answers it: 21 fields, field 0 the worker code, field 11 RaZaFaire, field 14 the structure's name.</summary>
    public abstract class OfficeTest : AppTest
    {
        /// <summary>
        /// Builds the config row for a worker code: raz and name fill fields 11 and 14, and every
        /// other field is fixed. The 10 and 30 are the values the rule test reads back as
        /// DelaiSynchro and MessHisto once the office's config replaces the phone's.
        /// </summary>
        protected static string Config(string code, bool raz = false, string name = "Ma structure") =>
            Row(code, false, "N", false, false, 0, true, 0, false, 10, 30, raz, false, false, name, 0, 1, false, 0, false, false);

        /// <summary>
        /// A new client on each call, aimed at the Office address, so a do method sees whatever
        /// answers OfficeRows set last.
        /// </summary>
        protected Service1 Service() => new Service1 { Url = Office };
    }

    /// <summary>
    /// Sets up a blank phone by scanning the structure's tag; the office's config and worker list
    /// decide which home page opens.
    /// </summary>
    public class FirstSetupTest : OfficeTest
    {
        [Fact]
        public void ThePlainTagSetsThePhoneUpForItsWorker()
        {
            // The office answers both the config and the worker list before the scan; the config's
            // field 0, A12, makes this a single worker's phone.
            OfficeRows("getconfigsalarie", Config("A12"));
            OfficeRows("getsalarie", Row("DURAND", "Marie", "A12", "", "A"));
            Start();
            // The tag's first field, S1, is stored as the structure code and its last field as the
            // web service address, as the tuple below checks.
            var screen = Until("== FormHome ==", "scan S1#x#x#x#" + Office);
            Assert.StartsWith("== FormHome ==", screen);
            Assert.Contains("DURAND Marie", screen);
            var bd = new ClassDataBD();
            // The structure's name comes from field 14 of the office's config, not from the tag.
            Assert.Equal(("S1", "Ma structure", Office), (bd.gettelws().codestruct, bd.gettelws().NomStruct, bd.gettelws().WebService));
            Assert.Equal("A12", bd.GetTelConfig().CodeAidant);
        }

        [Fact]
        public void TheEncodedTagSetsASharedPhoneUp()
        {
            // An empty worker code in the config makes the phone shared: its home page lists the
            // office's workers as code - name.
            OfficeRows("getconfigsalarie", Config(""));
            OfficeRows("getsalarie", Row("DURAND", "Marie", "A12", "", "A"));
            Start();
            // A $$$ prefix marks an encrypted tag; once decrypted with cryptage, it sets the phone
            // up like the plain one.
            var screen = Until("== FormHomeSansAidant ==", "scan $$$" + new cryptage().encrypte("S1#x#x#x#" + Office));
            Assert.StartsWith("== FormHomeSansAidant ==", screen);
            Assert.Contains("A12 - DURAND Marie", screen);
            Assert.Equal(Office, new ClassDataBD().gettelws().WebService);
        }

        [Fact]
        public void AnEmptyTagOrAnUnknownPhoneLeavesThePhoneToSetUp()
        {
            Start();
            // A scan with no text is refused with this alert.
            Assert.Contains("ALERT Information: La puce NFC n'est pas paramétrée", Until("ALERT", "scan"));
            Do("ok");
            // With no config row for this phone, the TelConfig fetch fails, and the alert's OK
            // returns to the setup page without storing a TelConfig.
            OfficeRows("getconfigsalarie");
            Assert.Contains("ALERT Attention: La récupération de TelConfig n'a pas abouti", Until("ALERT", "scan S1#x#x#x#" + Office));
            var screen = Do("ok");
            Assert.StartsWith("== FormPremiereSynchro ==", screen);
            Assert.Contains("Veuillez scanner la puce NFC", screen);
            Assert.Null(new ClassDataBD().GetTelConfig());
            // The office now knows the phone: the same tag sets it up.
            OfficeRows("getconfigsalarie", Config("A12"));
            OfficeRows("getsalarie", Row("DURAND", "Marie", "A12", "", "A"));
            screen = Until("== FormHome ==", "scan S1#x#x#x#" + Office);
            Assert.StartsWith("== FormHome ==", screen);
            Assert.DoesNotContain("ALERT", screen);
            // Exactly one TelConfig after the retry: the failed scan stored none, and the second
            // scan added a single row.
            Assert.Single(new ClassDataBD().database.Table<TelConfig>().ToList());
            // One row per scan that reached the office: the failed page no longer handles the retry.
            Assert.Equal(2, new ClassDataBD().database.Table<Telws>().Count());
        }
    }

    /// <summary>
    /// The Synchroniser button runs the full sync in the app, showing progress and disabling
    /// buttons until it ends or fails.
    /// </summary>
    public class ForcedSyncTest : OfficeTest
    {
        [Fact]
        public void TheSyncButtonRunsTheWholeSequenceWithItsProgress()
        {
            Store();
            Start();
            // The config answer lets the sync start.
            OfficeRows("getconfigsalarie", Config("A12"));
            // The office answers the messages last and slowly: a pipe it reads once the test writes to it.
            var messages = Path.Combine(Office, "getmessage2.txt");
            // mkfifo turns the messages answer into a named pipe. Opening a pipe for writing
            // blocks until a reader opens it, so the task completes only when the sync asks the
            // office for its messages.
            System.Diagnostics.Process.Start("mkfifo", messages).WaitForExit();
            var office = Task.Run(() => new StreamWriter(messages));
            Do("tap Synchroniser");
            // Waits at most a minute for that request, so a sync that never reaches the messages
            // fails here instead of hanging.
            Assert.True(office.Wait(TimeSpan.FromSeconds(60)));
            // While the office holds the messages back, the screen stays busy at 90 % with
            // Messagerie disabled: the messages are the sync's last step.
            var screen = Until("(progress 90 %)");
            Assert.Contains("(busy)", screen);
            Assert.Contains("(progress 90 %)", screen);
            Assert.Contains("[1] Messagerie (disabled)", screen);
            // Closing the writer ends the answer. The row ends with a carriage return, like the
            // one written to getsalarie.sent in the reset test.
            using (var writer = office.Result)
                writer.Write(Row("Bonjour", "", "2016-03-01 09:30:00", "Bureau") + "\r");
            File.ReadAllText(messages);   // the office empties the pipe once answered
            // The button's label back on the screen marks the end of the sync. By then the screen
            // shows one new message and no progress, and the message sound has played.
            screen = Until("Synchroniser");
            Assert.Contains("[1] Messagerie (1)", screen);
            Assert.DoesNotContain("(progress", screen);
            Assert.Contains("[sound] message", PrintedLines());
        }

        [Fact]
        public void TheOfficeAskingForAResetRunsTheFirstConfigurationAgain()
        {
            // B7 is a second local worker, absent from the office's list.
            Store();
            new ClassDataBD().insertPlaidant("B7", "MARTIN Paul", "", "A");
            Start();
            // raz: true sets field 11 of the config, the office's reset request.
            OfficeRows("getconfigsalarie", Config("A12", raz: true));
            File.WriteAllText(Path.Combine(Office, "getsalarie.sent"), Row("DURAND", "Marie", "A12", "", "A") + "\r");
            Until("Synchroniser", "tap Synchroniser");
            // After the reset only the office's worker is left: the local B7 is gone, and DURAND
            // Marie comes from the office's list.
            Assert.Equal(new[] { "DURAND Marie" }, new ClassDataBD().getPlAidant().Select(p => p.PLANomPrenom));
        }

        [Fact]
        public void AnUnreachableOfficeShowsASyncError()
        {
            Store();
            Start();
            // Without the Office directory every call fails, as a lost network would.
            Directory.Delete(Office, true);
            var screen = Until("ALERT", "tap Synchroniser");
            Assert.Contains("ALERT Erreur de synchro: Réseau instable, réessayez ultérieurement [OK]", screen);
            screen = Do("ok");
            // After OK, the sync and message buttons are back and none is disabled.
            Assert.Contains("[10] Synchroniser", screen);
            Assert.Contains("[1] Messagerie", screen);
            Assert.DoesNotContain("(disabled)", screen);
        }
    }

    public class BackgroundSyncTest : OfficeTest
    {
        /// <summary>Binds to the service as the activity does, to see it.</summary>
        class Connection : Java.Lang.Object, IServiceConnection
        {
            /// <summary>
            /// Set when the bind connects and null until then, hence the null-conditional check
            /// while waiting.
            /// </summary>
            public Class1Myservice Service;
            /// <summary>
            /// The binder from Class1Myservice is a DemoServiceBinder, which hands out the running
            /// service.
            /// </summary>
            public void OnServiceConnected(ComponentName name, IBinder service) => Service = ((DemoServiceBinder)service).GetDemoService();
            public void OnServiceDisconnected(ComponentName name) { }
        }

        [Fact]
        public void TheThirdStartOfTheServiceSyncs()
        {
            Store();
            Start();
            // The alarm's first time is past, so a timer on the pool starts the service once: waits for that start.
            var connection = new Connection();
            Host.Activity.BindService(new Intent(Host.Activity, typeof(Class1Myservice)), connection, Bind.AutoCreate);
            // firstpass reaching 1 shows that the timer's start has happened, before any alarm is
            // sent.
            Until(() => connection.Service?.firstpass == 1);
            // A message for the service's sync to fetch.
            OfficeRows("getmessage2", Row("Bonjour", "", "2016-03-01 09:30:00", "Bureau"));
            Do("alarm");
            // The first alarm is the second start and does not sync, so there is no Service OK
            // toast yet.
            Assert.DoesNotContain("[toast] Service OK", PrintedLines());
            Do("alarm");
            // The second alarm is the third start, which syncs and shows the toast.
            Assert.Contains("[toast] Service OK", PrintedLines());
            // Polls up to 30 times every half second, 15 seconds in all, for getmessage2.sent,
            // which shows that the office has answered the messages.
            for (var i = 0; i < 30 && !File.Exists(Path.Combine(Office, "getmessage2.sent")); i++)
                Do("wait 0.5");
            // A12's received messages end with the office's Bonjour, after Bienvenue.
            Assert.Equal(new[] { "Bienvenue", "Bonjour" }, new ClassDataBD().getMsgrecu("A12").Select(m => m.TXTMessage));
        }
    }

    /// <summary>
    /// Calls the service's sync steps on an instance that is never started. Each step takes the
    /// database, a client, the structure code S1 and, as its last argument, the worker code.
    /// </summary>
    public class SyncRulesTest : OfficeTest
    {
        readonly Class1Myservice service = new Class1Myservice();

        [Fact]
        public void TheOfficesConfigReplacesThePhonesOneUnlessEmpty()
        {
            // With the phone's DelaiSynchro at 15, an office answer with no row leaves the stored
            // config as it is.
            Store(c => c.DelaiSynchro = 15);
            var bd = new ClassDataBD();
            OfficeRows("getconfigsalarie");
            service.doconf(bd, Service(), "S1", "0", "A12");
            Assert.Equal(15, bd.GetTelConfig().DelaiSynchro);
            // A full answer replaces the config: CodeAidant becomes the office's B7, and
            // TempCodeAidant takes the worker code passed to doconf. DelaiSynchro, MessHisto and
            // TelTout take the office's 10, 30 and true.
            OfficeRows("getconfigsalarie", Config("B7", name: "Autre structure"));
            service.doconf(bd, Service(), "S1", "0", "A12");
            // Assert.Single proves the row is replaced rather than added.
            var config = Assert.Single(bd.database.Table<TelConfig>().ToList());
            Assert.Equal(("B7", "A12", 10, 30, true), (config.CodeAidant, config.TempCodeAidant, config.DelaiSynchro, config.MessHisto, config.TelTout));
            // Field 14 also renames the structure in the Telws row.
            Assert.Equal("Autre structure", bd.gettelws().NomStruct);
            // An empty worker code passed to doconf clears TempCodeAidant but keeps the office's
            // CodeAidant.
            service.doconf(bd, Service(), "S1", "0", "");
            config = Assert.Single(bd.database.Table<TelConfig>().ToList());
            Assert.Equal(("B7", ""), (config.CodeAidant, config.TempCodeAidant));
        }

        [Fact]
        public void TheReferenceTablesFollowTheOfficesAddsChangesAndDeletions()
        {
            Store();
            Start();
            // The refresh steps, called here in this order: workers, clients, acts, contacts,
            // reminder reasons.
            string[] steps = { "SYNCSALARIE", "SYNCLIENT", "SYNCACTES", "SYNCONTACT", "SYNCMOTIFS" };
            // The last field of each row is its operation: A adds, M changes and S deletes, as the
            // second round's asserts show.
            OfficeRows("getsalarie", Row("MARTIN", "Paul", "B7", "", "A"), Row("PETIT", "Luc", "C3", "", "A"));
            OfficeRows("getclient", Row("C1", "DUPONT Jean", "", "1 rue Haute", "", "", "54000", "Nancy", "A"), Row("C2", "LEROY Anne", "", "", "", "", "", "", "A"));
            OfficeRows("getactes2", Row("T1", "Toilette", "1", "A"), Row("T2", "Repas", "0", "A"));
            OfficeRows("getcontact", Row("Fils", "0601", "", "", "A", "F", "C1"), Row("Voisin", "0603", "", "", "A", "F", "C1"), Row("Fille", "0602", "", "", "A", "F", "C2"), Row("Ami", "0604", "", "", "A", "F", "C2"));
            OfficeRows("getsmotifs2", Row(5, 1, "R", "Retard", "A"), Row(6, 2, "R", "Absence", "A"));
            foreach (var step in steps)
                service.doselectrefresh(step);
            var bd = new ClassDataBD();
            // Nancy is field 7 of the client row, and the act's "1" is stored as ActSaiQte true.
            Assert.Equal(("Nancy", true), (bd.cherchePlaide("C1").PleVill, bd.GetActeByCodeActe("T1").ActSaiQte));
            // In the second round MARTIN becomes Pierre and PETIT is deleted; an S row's fields
            // past its key may be empty.
            OfficeRows("getsalarie", Row("MARTIN", "Pierre", "B7", "", "M"), Row("PETIT", "Luc", "C3", "", "S"));
            OfficeRows("getclient", Row("C1", "DUPONT Jeanne", "", "2 rue Basse", "", "", "57000", "Metz", "M"), Row("C2", "", "", "", "", "", "", "", "S"));
            OfficeRows("getactes2", Row("T1", "Toilette complète", "0", "M"), Row("T2", "", "", "S"));
            // A client's contacts are told apart by their names.
            OfficeRows("getcontact", Row("Fils", "0611", "", "", "M", "F", "C1"), Row("Voisin", "0613", "", "", "M", "F", "C1"), Row("Ami", "", "", "", "S", "", "C2"));
            OfficeRows("getsmotifs2", Row(5, 3, "R", "Retard important", "M"), Row(6, "", "", "", "S"));
            foreach (var step in steps)
                service.doselectrefresh(step);
            // DURAND Marie, A12, is absent from both answers and stays: only S rows delete.
            Assert.Equal(new[] { "A12 DURAND Marie", "B7 MARTIN Pierre" }, bd.getPlAidant().Select(p => p.PLACode + " " + p.PLANomPrenom).OrderBy(p => p));
            Assert.Equal(new[] { "C1 DUPONT Jeanne 2 rue Basse 57000 Metz" }, bd.listplaide().Select(c => string.Join(" ", c.PLECode, c.PLENomPrenom, c.PleAd1, c.PleCP, c.PleVill)));
            Assert.Equal(new[] { "T1 Toilette complète False" }, bd.database.Table<TELACTE>().ToList().Select(a => a.Actecode + " " + a.ActeDesc + " " + a.ActSaiQte));
            // C2's Fille is in no second answer and stays, while C2's Ami goes. The table lists
            // contacts in the order they were first added.
            Assert.Equal(new[] { "Fils 0611", "Voisin 0613", "Fille 0602" }, bd.database.Table<TELCONTACT>().ToList().Select(c => c.NomPrenomContact + " " + c.Telephone1));
            // A reason row's first field is its ID and its second field its order, so the changed
            // row reads 5 3, and the deleted 6 is gone.
            Assert.Equal(new[] { "5 3 Retard important" }, bd.database.Table<TELMotifRappel>().ToList().Select(m => m.ID + " " + m.OrdreMotif + " " + m.SujetDesc));
        }

        [Fact]
        public void ThePlanningKeepsItsTimesColoursTasksAndCountsDeletions()
        {
            Store();
            var bd = new ClassDataBD();
            // Plan rows give the client at field 0, the start at field 5 and the length in minutes
            // at field 6. The first row has colour 3 at field 9; the second has none and gets 0.
            OfficeRows("myplan", Row("C1", "", "", "", "", "2016-03-01 09:30:00", "45", "", "A", "3"), Row("C2", "", "", "", "", "2016-03-01 11:00:00", "30", "", "A"));
            // A task row for C2 at 11:00 with 20 minutes and the observation Porte; it ends up
            // attached to that plan's IDPLAN.
            OfficeRows("myplanact", Row("C2", "2016-03-01 11:00:00", "T1", "", "A", "20", "Porte"));
            service.dogetplan(bd, Service(), "S1", "0", "A12");
            service.dogetplantache(bd, Service(), "S1", "0", "A12");
            var plans = bd.database.Table<TELPLANNING>().OrderBy(p => p.tickdatedeb).ToList();
            var start = new DateTime(2016, 3, 1, 9, 30, 0);
            Assert.Equal(new[] { "C1 A12 3", "C2 A12 0" }, plans.Select(p => p.Plecode + " " + p.Placode + " " + p.Couleur));
            // For the 09:30 plan of 45 minutes, tickdatedeb holds the start's ticks, tickdatefin
            // those of 10:15, and tickJour those of midnight that day.
            Assert.Equal((start, start.Ticks, start.AddMinutes(45).Ticks, start.Date.Ticks), (plans[0].DateDeb, plans[0].tickdatedeb, plans[0].tickdatefin, plans[0].tickJour));
            var task = Assert.Single(bd.database.Table<TELPLANACTE>().ToList());
            Assert.Equal((plans[1].IDPLAN, "T1", 20, "Porte"), (task.IDPLAN, task.Numacte, task.DureeTache, task.Observations));
            // A deletion row with the client and start of the 09:30 C1 plan, which goes while C2
            // stays.
            OfficeRows("myplansuppr", Row("C1", "", "", "", "", "2016-03-01 09:30:00", "45", "", "S"));
            service.dogetplan(bd, Service(), "S1", "0", "A12");
            Assert.Equal(new[] { "C2" }, bd.database.Table<TELPLANNING>().ToList().Select(p => p.Plecode));
            // The deletion is counted in the planning notification, so nbNotif is 1.
            Assert.Equal(1, bd.GetSaveNotification("planning").nbNotif);
        }

        [Fact]
        public void MessagesAndClockInsAreMarkedSentOnlyOnceTheOfficeHasThem()
        {
            Store();
            var bd = new ClassDataBD();
            // An outgoing message and a clock-in with its false flag, both waiting to be sent.
            bd.insertmessage(DateTime.Now, "E", "Rappelez-moi", false, 0, false, "", false, "A12");
            bd.insertPTG("A12", "C1", "D", DateTime.Now, "T1", false, 48.5, 6.25);
            Directory.Delete(Office, true);
            // With the office gone, each send throws WebException to its caller, and both items
            // stay waiting.
            Assert.Throws<System.Net.WebException>(() => service.domessagesend(bd, Service(), "S1", "0", "A12"));
            Assert.Throws<System.Net.WebException>(() => service.dosendpointage(bd, Service(), "S1", "0", "A12"));
            Assert.Equal((1, 1), (bd.getMsgtosend().Count(), bd.GetPointagetosend().Count()));
            Directory.CreateDirectory(Office);
            // Once the office answers, each send empties its queue, and the office has received
            // exactly one tab-separated line for each.
            service.domessagesend(bd, Service(), "S1", "0", "A12");
            service.dosendpointage(bd, Service(), "S1", "0", "A12");
            Assert.Equal((0, 0), (bd.getMsgtosend().Count(), bd.GetPointagetosend().Count()));
            Assert.Contains("\tRappelez-moi\t", Assert.Single(OfficeReceived("sendmessage2")));
            Assert.Contains("\tA12\tC1\t", Assert.Single(OfficeReceived("sendpts2")));
        }

        [Fact]
        public void ARefreshWithGpsReportingAndNoOfficeEndsQuietly()
        {
            // With LocalisationGPS at 2 and no office, dorefresh returns without throwing and
            // leaves the config stored.
            Store(c => c.LocalisationGPS = 2);
            Start();
            Directory.Delete(Office, true);
            service.dorefresh();
            Assert.NotNull(new ClassDataBD().GetTelConfig());
        }

        [Fact]
        public void AResetIsDueWhenFlaggedOrWithoutConfig()
        {
            // Nothing is stored yet, and a missing config counts as a reset due: 1.
            Assert.Equal(1, service.TestIf_RaZ());
            Store(c => c.RaZaFaire = true);
            Assert.Equal(1, service.TestIf_RaZ());
            var bd = new ClassDataBD();
            var config = bd.GetTelConfig();
            // With the flag cleared in the stored row, the check returns 0.
            config.RaZaFaire = false;
            bd.database.Update(config);
            Assert.Equal(0, service.TestIf_RaZ());
        }
    }
}
