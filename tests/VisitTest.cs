/*
 * Records a worker's visit by choosing start or end and scanning the client's tag, then checks
 * what is stored and sent. VisitBase stores the phone for A12 with client C1, three acts and a
 * plan begun ten minutes ago. Scan drives the Enregistrement page, the button and the tag, and
 * Last waits for a number of clock-ins. The tests cover repeat confirmations, the act pages,
 * positions, the end reminder and the clock-offset messages. VisitRuleTest asks ClassDataBD
 * directly which plan and clock-in a scan relates to.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DorneVel;
using Xunit;

namespace Tests
{
    /// <summary>The client MARTIN Paul (C1), a catalogue of acts and today's visit to him, started 10 minutes ago.</summary>
    public abstract class VisitBase : AppTest
    {
        /// <summary>
        /// Set by Client, or directly in tests that store their own plans; every helper reads it.
        /// </summary>
        protected ClassDataBD Bd;

        /// <summary>
        /// change adjusts the stored config, duree is the plan's length in minutes, and plannedActs
        /// are the acts of plan 1. Only CD gets the true flag, and it is the act whose adding opens
        /// FormSaiQte below.
        /// </summary>
        protected void Client(Action<TelConfig> change = null, int duree = 60, params string[] plannedActs)
        {
            Store(change);
            Bd = new ClassDataBD();
            Bd.insertPlAide("C1", "MARTIN Paul", "", "", "", "", "");
            Bd.insertActes("AB", "Toilette", false, false, "A");
            Bd.insertActes("CD", "Courses", true, false, "A");
            Bd.insertActes("EF", "Repas", false, false, "A");
            // The plan started ten minutes ago, so it is running when the test scans.
            var deb = DateTime.Now.AddMinutes(-10);
            Bd.insertPlanning("C1", "A12", deb, deb.Ticks, duree, "A");
            // With no act given, AB is the single planned act. Each act gets Savon doux and 30
            // minutes and is attached to plan 1, the plan just inserted; a later second plan is
            // addressed as 2.
            foreach (var acte in plannedActs.DefaultIfEmpty("AB"))
                Bd.insertTelPlanacte(1, acte, "Savon doux", 30, "A");
        }

        /// <summary>
        /// A past clock-in with the flag the send test leaves false, so the single sendpts2 line
        /// asserted later is the scan's own.
        /// </summary>
        protected void Pointage(string type, int minutesAgo = 30) =>
            Bd.insertPTG("A12", "C1", type, DateTime.Now.AddMinutes(-minutesAgo), "", true, 0, 0);

        /// <summary>
        /// Ordered by time, so Last returns the latest clock-in, not the latest inserted.
        /// </summary>
        protected TELPointage[] Pointages() =>
            Bd.database.Table<TELPointage>().ToList().OrderBy(p => p.tickdateheure).ToArray();

        /// <summary>
        /// Waits for at least count clock-ins, then requires exactly count, so an extra recording
        /// also fails.
        /// </summary>
        protected TELPointage Last(int count)
        {
            Until(() => Pointages().Length >= count);
            Assert.Equal(count, Pointages().Length);
            return Pointages().Last();
        }

        /// <summary>
        /// A null button skips the choice, for configs whose Enregistrement page goes straight to
        /// the scan. The default tag holds client C1 after its '#'.
        /// </summary>
        protected string Scan(string button, string tag = "x#C1")
        {
            Do("tap Enregistrement");
            if (button != null)
                Do("tap " + button);
            return Do("scan " + tag);
        }
    }

    public class VisitTest : VisitBase
    {
        [Fact]
        public void AStartIsRecordedSentAndASecondStartIsAsked()
        {
            // GPS mode 1 with the geolocator position set: the start stores 48.5 and 6.25.
            Client(c => c.LocalisationGPS = 1);
            Environment.SetEnvironmentVariable("GEOLOCATOR_POSITION", "48.5,6.25");
            Start();
            // The choice page opens with the worker and the time, with one or two hour digits.
            Assert.Matches(@"^== FormDebFinInter ==\nDURAND Marie\n\d\d?:\d\d\n", Do("tap Enregistrement"));
            Assert.Contains("== FormNFC ==\nDébut", Do("tap Début"));
            // A text with no '#' holds no client code: the scan is ignored.
            Assert.StartsWith("== FormNFC ==", Do("scan hello"));
            Assert.DoesNotContain(PrintedLines(), l => l.StartsWith("[crash]"));
            var screen = Do("scan x#C1");
            Assert.StartsWith("== FormHome ==", screen);
            // The alert shows the recorded time; the clock-in holds the worker, the client, type D
            // and the position.
            var ptg = Last(1);
            Assert.Contains("ALERT Enregistrement: Début de prestation enregistrée à " + ptg.dateheure.ToShortTimeString() + " pour DURAND Marie chez MARTIN Paul [OK]", screen);
            Assert.Equal(("A12", "C1", "D", 48.5, 6.25), (ptg.Placode, ptg.Plecode, ptg.type, ptg.latitude, ptg.longitude));
            Until(() => OfficeReceived("sendpts2").Length > 0);
            // The line sent ends with the worker, client, time, type, an empty act list, latitude
            // and longitude, separated by tabs.
            Assert.EndsWith("\tA12\tC1\t" + ptg.dateheure + "\tD\t\t48.5\t6.25", Assert.Single(OfficeReceived("sendpts2")));

            Do("ok");
            // A second start while the last clock-in is a start asks first; No records nothing.
            Assert.Contains("ALERT Information: Vous avez enregistré 2 débuts, voulez-vous continuer ? [Oui] [Non]", Scan("Début"));
            Assert.StartsWith("== FormHome ==", Do("no"));
            Assert.Single(Pointages());
        }

        [Fact]
        public void TheTasksToDoShowTheirDurationAndObservations()
        {
            // AffacteDebut shows the planned acts at start, AB and EF, each with its 30 minutes.
            Client(c => c.AffacteDebut = true, 60, "AB", "EF");
            Start();
            var screen = Scan("Début");
            Assert.Contains("== FormActesARealiser ==\n[1] AB - Toilette | Durée: 30min\n[2] EF - Repas | Durée: 30min\n[3] OK\n", screen);
            Do("ok");
            // Tapping an act shows its observation.
            Assert.Contains("ALERT Observations: Savon doux [OK]", Do("tap 1"));
            Assert.StartsWith("== FormHome ==", Do("tap OK"));
            // Without a GPS mode, the position is stored as 0, 0.
            Assert.Equal((0.0, 0.0), (Last(1).latitude, Last(1).longitude));
        }

        [Fact]
        public void AnEndWithoutActsIsRecordedAndAnEndAfterAnEndIsAsked()
        {
            Client();
            Pointage("D");
            Start();
            // Without AffacteFin, an end is recorded at once with an empty act list.
            var screen = Scan("Fin");
            Assert.StartsWith("== FormHome ==", screen);
            Assert.Contains("ALERT Information: Fin de prestation enregistrée pour DURAND Marie chez MARTIN Paul [OK]", screen);
            var ptg = Last(2);
            Assert.Equal(("C1", "F", "", 0.0), (ptg.Plecode, ptg.type, ptg.listeActes ?? "", ptg.latitude));
            Until(() => OfficeReceived("sendpts2").Length > 0);
            Assert.Contains("\tF\t", Assert.Single(OfficeReceived("sendpts2")));

            Do("ok");
            // An end while the last clock-in is an end asks about a forgotten start; No records
            // nothing.
            Assert.Contains("ALERT Information: Vous avez oublié d'enregistrer le début de l'intervention, voulez-vous continuer? [Oui] [Non]", Scan("Fin"));
            Assert.StartsWith("== FormHome ==", Do("no"));
            Assert.Equal(2, Pointages().Length);
        }

        [Fact]
        public void AnEndWithActsTakesPlannedAndAddedActsWithTheirQuantity()
        {
            // A later plan for C1, in 40 minutes, holds CD; the end page preselects only AB and
            // EF, the running plan's acts.
            Client(c => { c.AffacteFin = true; c.LocalisationGPS = 1; }, 60, "AB", "EF");
            var next = DateTime.Now.AddMinutes(40);
            Bd.insertPlanning("C1", "A12", next, next.Ticks, 30, "A");
            Bd.insertTelPlanacte(2, "CD", "", 30, "A");
            Pointage("D");
            Start();
            var screen = Scan("Fin");
            // The page lists a search box, then every act to add, then the acts already chosen, to
            // delete.
            Assert.Contains("== FormRealisation ==\n[1] (Rechercher un acte)\n[2] AB | Toilette | [3] Ajouter\n[4] CD | Courses | [5] Ajouter\n[6] EF | Repas | [7] Ajouter\n"
                + "[8] AB | Toilette | [9] Supprimer\n[10] EF | Repas | [11] Supprimer\n[12] Valider", screen);
            // Typing C in the search box leaves CD as the only act to add.
            Assert.Contains("[1] C\n[2] CD | Courses | [3] Ajouter\n[4] AB", Do("type 1 C"));
            Assert.StartsWith("== FormSaiQte ==", Do("tap Ajouter"));
            Do("type 1 2");
            // The added CD line shows quantity 2.
            screen = Do("tap Valider");
            Assert.Contains("== FormRealisation ==\n[1] C\n[2] CD | Courses | [3] Ajouter\n[4] AB | Toilette | [5] Supprimer\n[6] EF | Repas | [7] Supprimer\n[8] CD | Courses | 2 | [9] Supprimer\n", screen);
            // Tap 7 deletes EF.
            Assert.DoesNotContain("EF", Do("tap 7"));
            screen = Do("tap Valider");
            Assert.StartsWith("== FormHome ==", screen);
            Assert.Contains("ALERT Info: Fin de prestation enregistrée à ", screen);
            var ptg = Last(2);
            // Each act is its code, then its quantity if any, then '#': AB#CD2#. With GPS mode 1,
            // the latitude stored here is 999.
            Assert.Equal(("C1", "F", "AB#CD2#", 999.0), (ptg.Plecode, ptg.type, ptg.listeActes, ptg.latitude));
        }

        [Fact]
        public void AnActWhoseQuantityIsLeftEmptyGoesOutAsItsCodeAndTheActsAfterItAreKept()
        {
            Client(c => c.AffacteFin = true);
            Pointage("D");
            Start();
            Scan("Fin");
            // Tap 5 adds CD and opens its quantity page, which is validated empty.
            Assert.StartsWith("== FormSaiQte ==", Do("tap 5"));
            Assert.Contains("[8] AB | Toilette | [9] Supprimer\n[10] CD | Courses | [11] Supprimer\n", Do("tap Valider"));
            // Tap 7 adds EF.
            Do("tap 7");
            Assert.StartsWith("== FormHome ==", Do("tap Valider"));
            // With its quantity empty CD is written alone, and EF after it is kept: AB#CD#EF#.
            Assert.Equal("AB#CD#EF#", Last(2).listeActes);
        }

        [Fact]
        public void APartialEndWithEndScansOnlyEndsItsListWithP()
        {
            // FinUniquement opens the end scan directly, and Partiel adds a Partiel button to the
            // act page.
            Client(c => { c.FinUniquement = true; c.AffacteFin = true; c.Partiel = true; });
            Pointage("D");
            Start();
            Assert.Contains("== FormNFC ==\nFin", Do("tap Enregistrement"));
            Assert.Contains("== FormRealisationAS ==\n[1] AB | Toilette\n[2] Valider\n[3] Partiel", Do("scan x#C1"));
            Assert.StartsWith("== FormHome ==", Do("tap Partiel"));
            // Partiel ends the list with P after the planned AB.
            Assert.Equal("AB#P", Last(2).listeActes);
        }

        [Fact]
        public void TheEndOfVisitReminderVibratesAndSounds()
        {
            // A 30-minute visit with a 30-minute margin leaves nothing to wait, so the reminder
            // follows the start at once.
            Client(c => c.DelaiFinInter = 30, 30);
            Start();
            Scan("Début");
            Until(() => PrintedLines().Contains("[sound] petitfininter"));
            // The 700 ms vibration comes with the start; the 500 ms one and the sound come with
            // the reminder.
            Assert.Equal(new[] { "[vibrate] 700 ms", "[vibrate] 500 ms", "[sound] petitfininter" }, PrintedLines());
        }

        [Fact]
        public void APhoneClockTenMinutesOffStoresAndSendsTheTwoMessages()
        {
            // A UDP server on a free loopback port answers one NTP request with a time ten minutes
            // ahead.
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Task.Run(async () =>
                {
                    var request = await server.ReceiveAsync();
                    // NTP counts seconds from 1900 in UTC, so the phone's clock reads ten minutes
                    // behind.
                    var seconds = (uint)(DateTime.UtcNow.AddMinutes(10) - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                    var reply = new byte[48];
                    reply[0] = 0x1C;
                    // The seconds go big-endian into the 48-byte reply's transmit timestamp, bytes
                    // 40 to 43.
                    BitConverter.GetBytes(seconds).Reverse().ToArray().CopyTo(reply, 40);
                    await server.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                });
                // NTP_SERVER points the app at that server.
                Environment.SetEnvironmentVariable("NTP_SERVER", "127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port);
                Client();
                Start();
                Scan("Début");
                // The using block keeps the server up until both messages have reached the office.
                Until(() => OfficeReceived("sendmessage2").Length >= 2);
            }
            var messages = Bd.database.Table<TELMsg>().ToList().Where(m => m.TXTMessage.StartsWith("L'heure du téléphone est décalée")).OrderBy(m => m.ID).ToArray();
            // One E message tells the office the phone's and network's times, and one R message
            // tells the worker the structure knows.
            Assert.Equal(new[] { "E", "R" }, messages.Select(m => m.Sens));
            Assert.Contains("; Heure réseau: ", messages[0].TXTMessage);
            Assert.Equal("L'heure du téléphone est décalée: La Strucure en a été informée.", messages[1].TXTMessage);
            Assert.Equal(new[] { "A12", "A12" }, messages.Select(m => m.placode));
            // The line sent carries the worker code, an empty field and the message text.
            Assert.Contains("\tA12\t\tL'heure du téléphone est décalée: Heure téléphone: ", OfficeReceived("sendmessage2")[0]);
        }
    }

    public class VisitRuleTest : VisitBase
    {
        [Fact]
        public void ThePlanOfAScanIsTheOnlyOneOfTheDayElseTheLatestStartedOrEnded()
        {
            Store();
            Bd = new ClassDataBD();
            var day = DateTime.Today.AddDays(3);
            // With one plan for C1 that day, at 20:00, it is chosen even for a start scanned at
            // 08:00.
            Bd.insertPlanning("C1", "A12", day.AddHours(20), day.AddHours(20).Ticks, 60, "A");
            Assert.Equal(day.AddHours(20).Ticks, Bd.GetPlanPourInterClient("A12", "C1", day.AddHours(8), "D").tickdatedeb);
            Bd.insertPlanning("C1", "A12", day.AddHours(8), day.AddHours(8).Ticks, 60, "A");
            Bd.insertPlanning("C1", "A12", day.AddHours(11), day.AddHours(11).Ticks, 60, "A");
            // The previous day's plan and C2's plan at 10:00 are not candidates.
            Bd.insertPlanning("C1", "A12", day.AddDays(-1).AddHours(10), day.AddDays(-1).AddHours(10).Ticks, 60, "A");
            Bd.insertPlanning("C2", "A12", day.AddHours(10), day.AddHours(10).Ticks, 60, "A");
            var scan = day.AddHours(10.5);
            // At 10:30 a start goes to the 11:00 plan and an end to the 08:00 plan.
            Assert.Equal(day.AddHours(11).Ticks, Bd.GetPlanPourInterClient("A12", "C1", scan, "D").tickdatedeb);
            Assert.Equal(day.AddHours(8).Ticks, Bd.GetPlanPourInterClient("A12", "C1", scan, "F").tickdatedeb);

            // No clock-in yet, so the result is null.
            Assert.Null(Bd.recupLastPtg("A12"));
            Bd.insertPTG("A12", "C1", "F", day.AddHours(9), "", true, 0, 0);
            Bd.insertPTG("A12", "C1", "D", day.AddHours(8), "", true, 0, 0);
            Bd.insertPTG("B7", "C1", "D", day.AddHours(10), "", true, 0, 0);
            // The latest by time is A12's end at 09:00, though the 08:00 start was inserted after
            // it; B7's 10:00 start belongs to another worker.
            Assert.Equal("F", Bd.recupLastPtg("A12").type);
        }

        [Fact]
        public void AStartAfterAnEndIsNotAskedAndAConfirmedSecondStartIsRecorded()
        {
            Client(c => c.LocalisationGPS = 1);
            Pointage("F");
            Start();
            // An encrypted tag works for visits too.
            var tag = "$$$" + new cryptage().encrypte("x#C1");
            var screen = Scan("Début", tag);
            Assert.Contains("ALERT Enregistrement: Début de prestation enregistrée à ", screen);
            // A start after an end is recorded without a question.
            Assert.DoesNotContain("ALERT Information", screen);
            var ptg = Last(2);
            // GPS mode 1 stores 999 for both coordinates here.
            Assert.Equal(("C1", "D", 999.0, 999.0), (ptg.Plecode, ptg.type, ptg.latitude, ptg.longitude));

            Do("ok");
            Scan("Début");
            // Yes records the second start.
            Assert.StartsWith("== FormHome ==", Do("yes"));
            Assert.Equal("D", Last(3).type);
        }

        [Fact]
        public void AFirstEndIsNotAskedAndAConfirmedEndAfterAnEndIsRecorded()
        {
            Client();
            Start();
            // With no clock-in before it, an end is recorded without a question.
            Assert.Contains("ALERT Information: Fin de prestation enregistrée pour DURAND Marie chez MARTIN Paul", Scan("Fin"));
            Assert.Equal("F", Last(1).type);
            Do("ok");
            Scan("Fin");
            // Yes records an end after an end.
            Assert.Contains("ALERT Information: Fin de prestation enregistrée", Do("yes"));
            Assert.Equal("F", Last(2).type);
        }

        [Fact]
        public void AValidatedPartialPageListsItsActsWithoutP()
        {
            Client(c => { c.FinUniquement = true; c.AffacteFin = true; c.Partiel = true; }, 60, "AB", "CD");
            Pointage("D");
            Start();
            Scan(null);
            // Valider instead of Partiel writes AB#CD# with no P.
            Assert.StartsWith("== FormHome ==", Do("tap Valider"));
            Assert.Equal("AB#CD#", Last(2).listeActes);
        }

        [Fact]
        public void TheReminderWaitsForTheVisitsDurationLessItsMargin()
        {
            // A 31-minute visit with a 30-minute margin leaves a minute to wait.
            Client(c => c.DelaiFinInter = 30, 31);
            Start();
            Scan("Début");
            Last(1);
            Thread.Sleep(500);
            // Half a second after the start, only the start's vibration has happened.
            Assert.Equal(new[] { "[vibrate] 700 ms" }, PrintedLines());
        }
    }
}
