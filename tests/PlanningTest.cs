/*
 * Tests worker choice, home badges, day planning, calendar, visit and client sheet screens through
 * the text phone, then the about, admin and GPS pages, then the data and view-model rules behind
 * them. StorePlanning seeds the office with OfficeRows and runs the sync calls of Class1Myservice
 * itself, so the store already holds a planning when Start opens the app. PlanningTestRules skips
 * the phone: it writes TELPLANNING and SaveNotifications rows directly and reads the results back
 * from ClassDataBD and the view models. Visit dates are built from today, so the calendar shows
 * them in the current month.
 */
using System;
using System.IO;
using System.Linq;
using DorneVel;
using DorneVel.Droid;
using DorneVel.Droid.weblorralio;
using Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XamForms.Controls;
using Xunit;

namespace Tests
{
    /// <summary>Worker choice, home, planning, calendar, a visit and its client sheet, through the text phone.</summary>
    public class PlanningTest : AppTest
    {
        static readonly DateTime Today = DateTime.Today;
        // Days of this month other than today, so the calendar shows them without changing month: worked in the morning, the afternoon, both.
        static readonly DateTime[] Days = new[] { 10, 11, 12, 13 }.Where(d => d != Today.Day).Select(d => new DateTime(Today.Year, Today.Month, d)).ToArray();
        static readonly DateTime Other = Days[0];

        /// <summary>
        /// Gives the day at that hour and minute in "yyyy-MM-dd HH:mm" form, so At(Today, 9, 30) is
        /// today at 09:30.
        /// </summary>
        static string At(DateTime day, int hour, int minute) => day.AddHours(hour).AddMinutes(minute).ToString("yyyy-MM-dd HH:mm");

        /// <summary>The office's planning for A12 as the app syncs it: today's visits to C1 (colour 1, two tasks) and to the unknown C9, visits on Days; the client C1 with its access.</summary>
        void StorePlanning()
        {
            Store();
            var bd = new ClassDataBD();
            bd.insertPlAide("C1", "DUPONT Jean", "12 rue des Lilas", "", "", "54000", "Nancy");
            // Only the first visit, today at 9:30 for 45 minutes, has colour 1, and C9 names a
            // client the store does not hold. Other is worked in the morning, Days[1] in the
            // afternoon and Days[2] at both.
            OfficeRows("myplan", Row("C1", "", "", "", "", At(Today, 9, 30), 45, "", "A", "1"),
                Row("C9", "", "", "", "", At(Today, 14, 0), 30, "", "A"), Row("C1", "", "", "", "", At(Other, 8, 0), 60, "", "A"),
                Row("C1", "", "", "", "", At(Days[1], 15, 0), 30, "", "A"), Row("C1", "", "", "", "", At(Days[2], 9, 0), 30, "", "A"), Row("C1", "", "", "", "", At(Days[2], 16, 0), 30, "", "A"));
            // The two tasks of today's 9:30 visit, of 30 and 15 minutes; only T1 has an
            // observation.
            OfficeRows("myplanact", Row("C1", At(Today, 9, 30), "T1", "", "A", 30, "Gants dans le placard"), Row("C1", At(Today, 9, 30), "T2", "", "A", 15, ""));
            OfficeRows("getactes2", Row("T1", "Toilette", "0", "A"), Row("T2", "Repas", "0", "A"));
            OfficeRows("myplanfmission", Row("C1", "Clé chez la voisine", "Sonner deux fois", "A"));
            var service = new Class1Myservice();
            var office = new Service1 { Url = Office };
            // The sync calls run before Start, so the app opens on a store that already holds the
            // visits, tasks, task names and access notes.
            service.dogetplan(bd, office, "S1", "id", "A12");
            service.dogetplantache(bd, office, "S1", "id", "A12");
            service.doactes(bd, office, "S1", "id", "A12");
            service.docgetplanmission(bd, office, "S1", "id", "A12");
        }

        [Fact]
        public void TheWorkerIsChosenFromTheListOnASharedPhone()
        {
            // An empty worker code makes the app open on the worker list instead of the home.
            Store(c => { c.CodeAidant = ""; c.TempCodeAidant = ""; });
            // The picker then lists A12 and the added B7.
            new ClassDataBD().insertPlaidant("B7", "MARTIN Paul", "", "A");
            OfficeRows("getmessage2", Row("Bonjour Paul", "", At(Today, 8, 0), "Bureau"));
            var screen = Start();
            Assert.StartsWith("== FormHomeSansAidant ==", screen);
            Assert.Contains(" (A12 - DURAND Marie | B7 - MARTIN Paul)", screen);
            // Without a stored configuration the worker is told, and the home screen does not open.
            var bd = new ClassDataBD();
            var config = bd.GetTelConfig();
            // With the configuration deleted, choosing a worker must fail; it is put back after
            // the alert.
            bd.delconf();
            // Selects index 1 of picker 1, which is B7.
            Do("pick 1 1");
            // Button 2 is tapped until the alert shows, since the check runs after the tap.
            Assert.Contains("ALERT Attention: La récupération de TelConfig n'a pas abouti [OK]", Until("ALERT", "tap 2"));
            Assert.StartsWith("== FormHomeSansAidant ==", Do("ok"));
            bd.database.Insert(config);
            screen = Until("== FormHome ==", "tap 2");
            Assert.StartsWith("== FormHome ==", screen);
            Assert.Contains("MARTIN Paul", screen);
            // The chosen worker is kept as TempCodeAidant.
            Assert.Equal("B7", new ClassDataBD().GetTelConfig().TempCodeAidant);
            // The refresh fetched Paul's message.
            Assert.Contains("Messagerie (1)", screen);
            Assert.Contains(new ClassDataBD().getMsgrecu("B7"), m => m.TXTMessage == "Bonjour Paul");
        }

        [Fact]
        public void ATypedCodeMustBeKnown()
        {
            Store(c => { c.CodeAidant = ""; c.TempCodeAidant = ""; });
            Start();
            // View 3 is the code entry and button 4 validates it.
            Do("type 3 ZZ9");
            var screen = Until("ALERT", "tap 4");
            Assert.Contains("ALERT Erreur: Votre code intervenant inexistant [Ok]", screen);
            // An unknown code leaves TempCodeAidant empty.
            Assert.Equal("", new ClassDataBD().GetTelConfig().TempCodeAidant);
            Do("ok");
            var bd = new ClassDataBD();
            var config = bd.GetTelConfig();
            bd.delconf();
            Do("type 3 A12");
            Assert.Contains("ALERT Attention: La récupération de TelConfig n'a pas abouti [OK]", Until("ALERT", "tap 4"));
            Assert.StartsWith("== FormHomeSansAidant ==", Do("ok"));
            bd.database.Insert(config);
            screen = Until("== FormHome ==", "tap 4");
            Assert.StartsWith("== FormHome ==", screen);
            Assert.Contains("DURAND Marie", screen);
            Assert.Equal("A12", new ClassDataBD().GetTelConfig().TempCodeAidant);
        }

        [Fact]
        public void TheHomeShowsTheBadgesAndClearsThemWhenTheScreensAreOpened()
        {
            Store();
            var bd = new ClassDataBD();
            bd.database.Insert(new SaveNotifications { type = "message", nbNotif = 2 });
            bd.database.Insert(new SaveNotifications { type = "planning", nbNotif = 1 });
            // One pointage not yet sent, which the home counts.
            bd.insertPTG("A12", "C1", "D", DateTime.Now, "", false, 0, 0);
            // The home prints the time, and the minute may change between reading the clock and
            // printing the screen, so either reading is accepted.
            var before = DateTime.Now.ToShortTimeString();
            var screen = Start();
            Assert.Contains("DURAND Marie", screen);
            Assert.True(screen.Contains("\n" + before + "\n") || screen.Contains("\n" + DateTime.Now.ToShortTimeString() + "\n"), screen);
            Assert.Contains("Messagerie (2)", screen);
            Assert.Contains("Planning (1)", screen);
            Assert.Contains("1 pointage(s) non transmis", screen);
            var printed = PrintedLines();
            // Each count that rose on start vibrates once and plays its own sound.
            Assert.Equal(2, printed.Count(l => l == "[vibrate] 1000 ms"));
            Assert.Contains("[sound] message", printed);
            Assert.Contains("[sound] notif", printed);
            Assert.StartsWith("== FormHome ==", Do("back"));
            // Tap falls back to a contains match, so "Planning" reaches the button labelled
            // "Planning (1)".
            Assert.StartsWith("== FormPlanning ==", Do("tap Planning"));
            Do("back");
            Assert.StartsWith("== FormMessagerie ==", Do("tap Messagerie"));
            screen = Do("back");
            // Opening the two screens cleared both badges.
            Assert.Contains("] Messagerie\n", screen);
            Assert.Contains("] Planning\n", screen);
            // The message screen fetches a second after it opens, sending the unsent pointage: waits for that, so it does not run into the next test.
            Until(() => new ClassDataBD().getPtgNonEnvoyes() == 0);
        }

        [Fact]
        public void AWorkerNotFoundIsReported()
        {
            // A TempCodeAidant that matches no worker gives this error at start.
            Store(c => c.TempCodeAidant = "ZZ9");
            Assert.Contains("ALERT Erreur: Aidant non trouvé (aidant non actif) [OK]", Start());
        }

        [Fact]
        public void ThePlanningShowsTheDaysVisitsAndTheCalendarOpensAnotherDay()
        {
            StorePlanning();
            Start();
            var screen = Do("tap Planning");
            Assert.Contains(Today.ToShortDateString(), screen);
            // The address is followed by three spaces: the empty second and third address lines
            // are each joined with a space, and the row adds one more before the separator.
            Assert.Contains("09:30 - 10:15 | C1 - DUPONT Jean | 12 rue des Lilas   | 54000 Nancy | Durée: 45 mn", screen);
            // A visit to a client the store does not know shows only its code.
            Assert.Contains("14:00 - 14:30 | C9 | Durée: 30 mn", screen);
            // ">" moves to the next day, which has no visits, and "<" comes back.
            screen = Do("tap >");
            Assert.Contains(Today.AddDays(1).ToShortDateString(), screen);
            Assert.DoesNotContain("Durée", screen);
            Do("tap <");
            screen = Do("tap Calendrier");
            Assert.StartsWith("== FormCalendrier ==", screen);
            // Days with visits are marked with " *" after their number.
            Assert.Contains("] " + Today.Day + " *", screen);
            Assert.Contains("] " + Other.Day + " *", screen);
            SpecialDate[] marks = null;
            // The calendar's marks are read on the main thread, where the page lives.
            Host.Main.Send(() => marks = ((FormCalendrier)((FormsApplicationActivity)Host.Activity).CurrentPage).calendar.SpecialDates.ToArray());
            // Today has its own mark colour, and Other, Days[1] and Days[2] (morning, afternoon,
            // both) each get a different one.
            Assert.Equal(Color.Teal, marks.Single(m => m.Date == Today).BackgroundColor);
            Assert.Equal(Color.FromRgb(254, 216, 1), marks.Single(m => m.Date == Other).BackgroundColor);
            Assert.Equal(Color.FromRgb(255, 174, 201), marks.Single(m => m.Date == Days[1]).BackgroundColor);
            Assert.Equal(Color.FromRgb(112, 146, 190), marks.Single(m => m.Date == Days[2]).BackgroundColor);
            // Only the four days with visits are marked.
            Assert.Equal(4, marks.Length);
            // Tapping a marked day opens that day's planning.
            screen = Do("tap " + Other.Day + " *");
            Assert.StartsWith("== FormPlanning ==", screen);
            Assert.Contains("08:00 - 09:00 | C1 - DUPONT Jean", screen);
            // Back from that planning returns to the home, not to the calendar.
            screen = Do("back");
            Assert.StartsWith("== FormHome ==", screen);
            Assert.Contains("DURAND Marie", screen);
        }

        [Fact]
        public void AVisitShowsItsTasksAndLaunchesTheItinerary()
        {
            StorePlanning();
            Start();
            Do("tap Planning");
            // No item's text equals "09:30 - 10:15", so Tap picks the first item whose text
            // contains it, the 9:30 visit row.
            var screen = Do("tap 09:30 - 10:15");
            Assert.StartsWith("== FormInfoPlanning ==", screen);
            Assert.Contains("C1 - DUPONT Jean\n12 rue des Lilas 54000 Nancy\n09:30 - 10:15\n", screen);
            Assert.Contains("T1 - Toilette | Durée : 30 min", screen);
            Assert.Contains("T2 - Repas | Durée : 15 min", screen);
            // The visit opened is no longer coloured in the planning.
            Assert.Equal("0", new ClassDataBD().getPlanning("A12", Today).First().Couleur);
            Assert.Contains("ALERT Observations: Gants dans le placard [Ok]", Do("tap T1 - Toilette"));
            Do("ok");
            // The itinerary asks first, then opens a geo: query of the address with spaces turned
            // into +.
            Assert.Contains("ALERT : Lancer l'itinéraire? [Oui] [Annuler]", Do("tap Itinéraire"));
            Do("yes");
            Assert.Contains("[open] geo:0,0?q=12+rue+des+Lilas+54000+Nancy", PrintedLines());
        }

        [Fact]
        public void TheClientSheetShowsTheAccessAndAsksTheOfficeForMore()
        {
            StorePlanning();
            // Extra notes the office gives on request, one for C1 and one for C5.
            OfficeRows("myplanfmissionmodal", Row("C1", "Chien au jardin", "A"), Row("C5", "Autre client", "A"));
            Start();
            Do("tap Planning");
            Do("tap 09:30 - 10:15");
            var screen = Do("tap Fiche");
            Assert.StartsWith("== FormFicheM ==", screen);
            // The access notes show before the extra ones are asked for, the row's second field
            // first.
            Assert.Contains("Sonner deux fois\nClé chez la voisine\n", screen);
            Assert.DoesNotContain("Chien", screen);
            screen = Until("Infos complémentaires", "tap Infos complémentaires");
            // Only C1's extra note is shown, followed by the sync time.
            Assert.Contains("Chien au jardin\nDerniere synchro: ", screen);
            Assert.Contains("Dernière MAJ de la fiche: ", screen);
            // C5's row is still in the office file after the request.
            Assert.Contains("C5\tAutre client", File.ReadAllText(Path.Combine(Office, "myplanfmissionmodal.txt")));
        }
    }

    /// <summary>The about page, its admin popup and the GPS page, through the text phone.</summary>
    public class PlanningTestAbout : AppTest
    {
        [Fact]
        public void TheAboutPageShowsThePhoneAndResyncsTheClients()
        {
            Store();
            // The about page shows these two variables as the IMEI and the battery level.
            Environment.SetEnvironmentVariable("ANDROID_DEVICE_ID", "359881234567890");
            Environment.SetEnvironmentVariable("BATTERY_LEVEL", "85");
            new ClassDataBD().insertPlAide("C0", "ANCIEN Client", "", "", "", "", "");
            // C1 was handed over before; the office hands it again once asked to.
            File.WriteAllText(Path.Combine(Office, "getclient.sent"), Row("C1", "DUPONT Jean", "", "12 rue des Lilas", "", "", "54000", "Nancy", "A") + "\r");
            Start();
            var screen = Do("tap A propos");
            Assert.Contains("IMEI: 359881234567890\nNiveau batterie :85%\nMa structure\nVersion  :   3.1.0\n", screen);
            Until("Resynchroniser les clients", "tap Resynchroniser les clients");
            // After the resync the store holds only C1; the old client C0 is gone.
            Assert.Equal(new[] { "C1 DUPONT Jean 54000 Nancy" }, new ClassDataBD().listplaide().Select(c => c.PLECode + " " + c.PLENomPrenom + " " + c.PleCP + " " + c.PleVill));
            // The image opens the admin password popup.
            Assert.StartsWith("== FormMdpIntune ==", Do("tap (image)"));
            Do("type 1 0000");
            // A wrong password gives an error and keeps the popup open.
            Assert.Contains("ALERT Erreur: Mot de passe incorrect [Retour]", Do("tap Valider"));
            Do("ok");
            // Back leaves the popup on screen; only Fermer closes it.
            Assert.StartsWith("== FormMdpIntune ==", Do("back"));
            Assert.StartsWith("== FormAPropos ==", Do("tap Fermer"));
            // With the office folder removed, the resync fails with the network alert.
            Directory.Delete(Office, true);
            Assert.Contains("ALERT Erreur de synchro: Réseau instable, réessayez ultérieurement [OK]", Until("ALERT", "tap Resynchroniser les clients"));
        }

        [Fact]
        public void TheCompanyPortalCannotBeOpenedWhenItIsNotInstalled()
        {
            Store();
            Start();
            Exception thrown = null;
            // StartAc runs on the main thread and its exception is recorded. It must throw and
            // start no activity.
            Host.Main.Send(() => thrown = Record.Exception(() => new NativePages().StartAc()));
            Assert.NotNull(thrown);
            Assert.DoesNotContain(PrintedLines(), l => l.StartsWith("[start]"));
        }

        [Fact]
        public void TheGpsPageGetsAFixOrSaysItCannot()
        {
            Store();
            Start();
            // The GPS page is made the main page directly, on the main thread.
            Host.Main.Send(() => Application.Current.MainPage = new FORMLOCA());
            Assert.StartsWith("== FORMLOCA ==", Do("screen"));
            // Without GEOLOCATOR_POSITION there is no fix, and an alert says so.
            Assert.Contains("ALERT Alerte: Impossible de récuperer les données GPS [OK]", Do("tap Localiser"));
            Do("ok");
            Environment.SetEnvironmentVariable("GEOLOCATOR_POSITION", "48.69,6.18");
            var screen = Do("tap Localiser");
            Assert.StartsWith("== FORMLOCA ==", screen);
            Assert.DoesNotContain("ALERT", screen);
        }
    }

    /// <summary>The rules the planning, the calendar and the home badges rest on.</summary>
    public class PlanningTestRules : AppTest
    {
        static readonly DateTime Today = DateTime.Today;

        // As the sync stores a visit.
        static void Plan(ClassDataBD bd, string worker, string client, DateTime start, int minutes, string colour = null) =>
            bd.database.Insert(new TELPLANNING { Placode = worker, Plecode = client, DateDeb = start, tickJour = start.Date.Ticks, tickdatedeb = start.Ticks, tickdatefin = start.AddMinutes(minutes).Ticks, DureePrest = minutes, Couleur = colour });

        [Fact]
        public void ThePlanningRowsTellTheHoursTheColourAndTheClient()
        {
            Store();
            var bd = new ClassDataBD();
            bd.insertPlAide("C1", "DUPONT Jean", "12 rue des Lilas", "Bat B", "", "54000", "Nancy");
            // Colours "1", "2 " (trailing space included) and "3" each give a colour; "0" and a
            // null colour give none.
            Plan(bd, "A12", "C1", Today.AddHours(8), 30, "1");
            Plan(bd, "A12", "C1", Today.AddHours(9), 30, "2 ");
            Plan(bd, "A12", "C1", Today.AddHours(10), 30, "3");
            Plan(bd, "A12", "C1", Today.AddHours(11), 30, "0");
            Plan(bd, "A12", "C1", Today.AddHours(12), 30);
            // A visit ending past midnight, for a client the store does not know.
            Plan(bd, "A12", "C9", Today.AddHours(23).AddMinutes(30), 45);
            var vm = new ViewModelPlanning();
            vm.RempliPlanning(Today, "A12");
            var rows = vm.Vmp.ToArray();
            // Rows come in start order, and the C9 row has no colour either.
            Assert.Equal(new[] { Color.FromHex("#DB2525"), Color.FromHex("#FE8801"), Color.FromHex("#0184F6"), Color.Transparent, Color.Transparent, Color.Transparent }, rows.Select(r => r.BckColor));
            Assert.Equal("08:00 - 08:30", rows[0].HDeb);
            Assert.Equal("C1 - DUPONT Jean", rows[0].NomPrenomAide);
            // "12 rue des Lilas" + " " + "Bat B" + " " + "" leaves the trailing space.
            Assert.Equal("12 rue des Lilas Bat B ", rows[0].PleAd);
            Assert.Equal("54000 Nancy", rows[0].PleCPVille);
            Assert.Equal("Durée: 30 mn", rows[0].Duree);
            // Past midnight, and a client the phone does not know.
            Assert.Equal("23:30 - 00:15", rows[5].HDeb);
            Assert.Equal("C9", rows[5].NomPrenomAide);
            Assert.Null(rows[5].PleAd);
        }

        [Fact]
        public void ADaysPlanningAndTheWorkedDaysKeepToTheirWindows()
        {
            Store();
            var bd = new ClassDataBD();
            // Visits at the very start and end of today, at noon, at tomorrow's midnight, 30 and
            // 31 days back, and one for B7.
            Plan(bd, "A12", "C1", Today, 30);
            Plan(bd, "A12", "C1", Today.AddHours(23).AddMinutes(59), 30);
            Plan(bd, "A12", "C1", Today.AddHours(12), 30);
            Plan(bd, "A12", "C1", Today.AddDays(1), 30);
            Plan(bd, "A12", "C1", Today.AddDays(-30).AddHours(15), 30);
            Plan(bd, "A12", "C1", Today.AddDays(-31).AddHours(9), 30);
            Plan(bd, "B7", "C1", Today.AddDays(2).AddHours(10), 30);
            // The day holds 0:00 to 23:59 but not the next midnight, in start order, although
            // 23:59 was stored before noon.
            Assert.Equal(new[] { 0, 12, 23 }, bd.getPlanning("A12", Today).Select(p => p.DateDeb.Hour));
            // The calendar's days: each worked day once, from MessHisto (30) days back, the worker's only.
            Assert.Equal(new[] { Today.AddDays(-30), Today, Today.AddDays(1) }, bd.getJoursDeTravail("A12").Select(p => new DateTime(p.tickJour)).OrderBy(d => d));
            // The first and last visit of a day; on the day 30 back the only visit is at 15:00.
            Assert.Equal(Today, bd.getFirstPlan("A12", Today).DateDeb);
            Assert.Equal(Today.AddHours(23).AddMinutes(59), bd.getLastPlan("A12", Today).DateDeb);
            Assert.Equal(15, bd.getLastPlan("A12", Today.AddDays(-30)).DateDeb.Hour);
        }

        [Fact]
        public void TheHomeBadgesRiseOnlyWhenTheStoredCountRises()
        {
            Store();
            var bd = new ClassDataBD();
            var vm = new ViewModelHome();
            Action refresh = () => { vm.RempliNbMsg(); vm.RempliNbModifPlan(); };
            // With no stored counts the labels carry no number and nothing vibrates or sounds.
            refresh();
            Assert.Equal(("Messagerie", "Planning"), (vm.NbMsg, vm.NbPlan));
            Assert.Empty(PrintedLines());
            bd.database.Insert(new SaveNotifications { type = "message", nbNotif = 2 });
            bd.database.Insert(new SaveNotifications { type = "planning", nbNotif = 1 });
            refresh();
            Assert.Equal(("Messagerie (2)", "Planning (1)"), (vm.NbMsg, vm.NbPlan));
            // Each rising count vibrates for 1000 ms and plays its sound, message before planning,
            // in the order of the refresh.
            Assert.Equal(new[] { "[vibrate] 1000 ms", "[sound] message", "[vibrate] 1000 ms", "[sound] notif" }, PrintedLines());
            refresh();
            // The same counts again make no sound.
            Assert.Equal(4, PrintedLines().Length);
            // updateNotif adds to the stored count: 2 + 1 gives 3, so only the message badge
            // rises.
            bd.updateNotif(1, "message");
            refresh();
            Assert.Equal(("Messagerie (3)", "Planning (1)"), (vm.NbMsg, vm.NbPlan));
            Assert.Equal(new[] { "[vibrate] 1000 ms", "[sound] message" }, PrintedLines().Skip(4));
            // A deleted row and a zero count both give the plain label, and falling counts make no
            // sound.
            bd.delNotif("message");
            bd.database.Execute("update SaveNotifications set nbNotif = 0 where type = 'planning'");
            refresh();
            Assert.Equal(("Messagerie", "Planning"), (vm.NbMsg, vm.NbPlan));
            Assert.Equal(6, PrintedLines().Length);
            // Once a row is deleted, a new count rises from nothing.
            bd.updateNotif(2, "planning");
            refresh();
            bd.delNotif("planning");
            refresh();
            // Planning rose to 2 before its row was deleted, yet a new row of 1 still shows "(1)".
            bd.database.Insert(new SaveNotifications { type = "message", nbNotif = 1 });
            bd.database.Insert(new SaveNotifications { type = "planning", nbNotif = 1 });
            refresh();
            Assert.Equal(("Messagerie (1)", "Planning (1)"), (vm.NbMsg, vm.NbPlan));
        }
    }
}
