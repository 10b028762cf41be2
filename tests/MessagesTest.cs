/*
 * Drives the messaging, call-back, distress, emergency, structure and directory screens through
 * text commands, and checks three things: the screen text, the messages ClassDataBD stored, and
 * the lines OfficeReceived reports for sendmessage2. Each screen test seeds the store with Store
 * and ClassDataBD inserts and may queue office rows with OfficeRows. It then calls Start and
 * asserts on the screens that Do returns. The "[n]" numbers follow the order in which the screen
 * numbered its tappable items, so adding a view to a page shifts every number after it. The last
 * tests call the view models and the send service directly, without the phone.
 */
using System;
using System.Linq;
using DorneVel;
using DorneVel.Droid;
using DorneVel.Droid.weblorralio;
using Xunit;

namespace Tests
{
    public class MessagesTest : AppTest
    {
        /// <summary>
        /// Reads back the messages stored for worker A12 through getMsg, so each test can compare
        /// them with what it seeded and what the screens were made to do.
        /// </summary>
        static TELMsg[] Messages() => new ClassDataBD().getMsg("A12").ToArray();

        [Fact]
        public void TheWorkerReadsFetchesAndSendsMessages()
        {
            Store();
            var bd = new ClassDataBD();
            // One received message from a sender and one sent message without a sender. The fourth
            // and fifth arguments come back as the last two columns of a sent line, as
            // TheOfficeReceivesEachQueuedMessageOnce shows.
            bd.insertmessage(new DateTime(2024, 5, 2, 9, 0, 0), "R", "Rappel RDV", true, 0, true, "Bureau", false, "A12");
            bd.insertmessage(new DateTime(2024, 5, 2, 9, 5, 0), "E", "Bien reçu", false, 0, true, null, true, "A12");
            // A stored message count of 1 is what puts "(1)" after Messagerie on the home.
            bd.database.Insert(new SaveNotifications { type = "message", nbNotif = 1 });
            OfficeRows("getmessage2", Row("Nouveau message", "x", "2024-05-02 10:00:00", "Paul"));
            Assert.Contains("] Messagerie (1)\n", Start());

            var screen = Do("tap Messagerie");
            // The received message takes row 1 and its delete action 2. The sent one takes row 3
            // and, as the missing "[4] Supprimer" shows, gets no delete action. A null sender
            // prints as an empty name, hence the two spaces in "De:  |".
            Assert.Contains("[1] De: Bureau | Rappel RDV | ", screen);
            Assert.Contains("[2] Supprimer\n[3] De:  | Bien reçu | ", screen);
            Assert.DoesNotContain("[4] Supprimer", screen);
            // Opening the list marks every stored message as read.
            Assert.All(Messages(), m => Assert.True(m.Lu));
            // The office's new message arrives after the page opens, so the screen is polled until
            // it holds row 4.
            Assert.Contains("[4] De: Paul | Nouveau message | ", Until("[4] De: Paul", "wait 1"));

            // Numbers 1 to 5 are the three rows and the delete actions of the two received ones,
            // so the message entry is view 6.
            Do("type 6 Bonjour");
            screen = Do("tap Envoyer");
            // The sent message becomes row 6 and pushes the entry to 7, where its placeholder
            // shows because the typed text was cleared.
            Assert.Contains("[6] Bonjour | ", screen);
            Assert.Contains("[7] (Votre message)", screen);
            // A sent line is tab-separated: the two identifiers the app passes, the worker code,
            // an empty column, the text, then the two values the message was stored with.
            Assert.Contains("S1\t000000000000000\tA12\t\tBonjour\tFalse\t0", OfficeReceived("sendmessage2"));
            Assert.Contains(Messages(), m => m.TXTMessage == "Bonjour" && m.Sens == "E" && m.Emis);
            // Back on the home, the badge has lost its count.
            Assert.Contains("] Messagerie\n", Do("back"));
        }

        [Fact]
        public void AnEmptyMailboxGetsTheWelcomeAndAnEmptyMessageDoesNothing()
        {
            Store();
            Start();
            // With nothing stored the list still shows one welcome row, and that row is saved, as
            // the single stored message below proves.
            Assert.Contains("[1] De: LORRALIO | Bienvenue ! | ", Do("tap Messagerie"));
            // View 3 is the entry here. No text follows the number, so the entry is left empty.
            Do("type 3");
            var screen = Do("tap Envoyer");
            // Empty text sends nothing: the page stays open, no row is added and the office gets
            // no line.
            Assert.StartsWith("== FormMessagerie ==", screen);
            Assert.DoesNotContain("[4] De:", screen);
            Assert.Single(Messages());
            Assert.Empty(OfficeReceived("sendmessage2"));
        }

        [Fact]
        public void WithMotifMsgTheMessageGoesOutWithItsReason()
        {
            // MotifMsg makes Envoyer go through a reason page before the message is sent.
            Store(c => c.MotifMsg = true);
            var bd = new ClassDataBD();
            // Reasons of type "m" are offered for messages and those of type "r" for call-back
            // requests, so Planning must not appear on this page.
            bd.database.Insert(new TELMotifRappel { ID = 7, SujetDesc = "Retard", OrdreMotif = 1, TypeMotif = "m" });
            bd.database.Insert(new TELMotifRappel { ID = 8, SujetDesc = "Planning", OrdreMotif = 1, TypeMotif = "r" });
            Start();
            Do("tap Messagerie");
            Do("type 3 Bonjour");
            var screen = Do("tap Envoyer");
            Assert.StartsWith("== FormMotifMessage ==\n[1] Retard\n", screen);
            Assert.DoesNotContain("Planning", screen);
            Assert.Contains("ALERT Confirmer: Envoyer le message avec le motif: \"Retard\" [Envoyer] [Annuler]", Do("tap Retard"));
            Assert.Contains("ALERT Information: Message envoyé !", Do("yes"));
            // After the information alert is answered, the app returns to the home.
            Assert.StartsWith("== FormHome ==", Do("ok"));
            // The chosen reason is put ahead of the text, on a line of its own, using
            // Environment.NewLine.
            var text = "Motif : Retard" + Environment.NewLine + "Bonjour";
            Assert.Contains(Messages(), m => m.TXTMessage == text && m.Sens == "E" && m.Emis);
            // The stored text holds a line break, so it reaches the office over two lines. Joining
            // them back with "\n" lets its end, with the reason ID 7 in the last column, be
            // checked at once.
            Assert.EndsWith("\tMotif : Retard\nBonjour\tFalse\t7", string.Join("\n", OfficeReceived("sendmessage2")));
        }

        [Fact]
        public void TheContextActionOfAReceivedMessageDeletesIt()
        {
            Store();
            var bd = new ClassDataBD();
            bd.insertmessage(new DateTime(2024, 5, 2, 9, 0, 0), "R", "A garder", false, 0, true, "Bureau", false, "A12");
            bd.insertmessage(new DateTime(2024, 5, 2, 9, 5, 0), "R", "A effacer", false, 0, true, "Bureau", false, "A12");
            Start();
            Do("tap Messagerie");
            // The message page fetches a second after it opens, so waiting lets that pass before
            // tapping by number.
            Do("wait 1");
            // Rows come oldest first: row 1 and delete 2 belong to "A garder", row 3 and delete 4
            // to "A effacer", so tapping 4 removes the later one.
            Do("tap 4");
            Assert.Equal(new[] { "A garder" }, Messages().Select(m => m.TXTMessage));
        }

        [Fact]
        public void TheWorkerAsksToBeCalledBack()
        {
            Store();
            var bd = new ClassDataBD();
            // Only "r" reasons are listed, in OrdreMotif order. Absence (1) comes before Planning
            // (2) although inserted after it, and Retard, of type "m", is left out.
            bd.database.Insert(new TELMotifRappel { ID = 8, SujetDesc = "Planning", OrdreMotif = 2, TypeMotif = "r" });
            bd.database.Insert(new TELMotifRappel { ID = 9, SujetDesc = "Absence", OrdreMotif = 1, TypeMotif = "r" });
            bd.database.Insert(new TELMotifRappel { ID = 7, SujetDesc = "Retard", OrdreMotif = 0, TypeMotif = "m" });
            Start();
            Assert.Equal("== FormRappelezMoi ==\n[1] Absence\n[2] Planning\n", Do("tap Rappelez-moi"));
            Assert.Contains("ALERT Confirmer: Voulez-vous envoyer une demande de rappel pour \"Planning\"  à la structure? [Oui] [Annuler]", Do("tap Planning"));
            // Answering no stays on the page and stores nothing.
            Assert.StartsWith("== FormRappelezMoi ==", Do("no"));
            Assert.Empty(Messages());
            Do("tap Planning");
            Assert.Contains("ALERT Information: Demande de rappel envoyée le ", Do("yes"));
            Assert.StartsWith("== FormHome ==", Do("ok"));
            var sent = Assert.Single(Messages());
            // A call-back request is stored as sent, with TypeRappel set and MotifRappel holding
            // the reason's ID, 8.
            Assert.Equal(("Rappelez moi ! Motif : Planning", true, 8, true), (sent.TXTMessage, sent.TypeRappel, sent.MotifRappel, sent.Emis));
            Assert.Equal(new[] { "S1\t000000000000000\tA12\t\tRappelez moi ! Motif : Planning\tTrue\t8" }, OfficeReceived("sendmessage2"));
        }

        [Fact]
        public void TheDistressAlertIsSentWithThePositionAndCallsTheDistressContact()
        {
            Store();
            // A contact of type "D" is the one the distress alert calls.
            new ClassDataBD().inserttelcontact("Chef", "0699", "", "D", "");
            Start();
            // This first alert goes out while GEOLOCATOR_POSITION is unset; the second goes out
            // after it is set.
            Assert.Contains("ALERT Attention: Confirmez-vous l’envoi de la demande de détresse", Do("tap DATI"));
            Do("yes");
            Environment.SetEnvironmentVariable("GEOLOCATOR_POSITION", "48.5,6.25");
            Do("tap DATI");
            Do("yes");
            var text = "Au secours ! Message de detresse envoyé par DURAND Marie, code aidant: A12. Position GPS(latitude-longitude): ";
            // Without a position the text ends in 9999-9999, and with one it ends in
            // latitude-longitude. The expected texts concatenate the doubles, so they are
            // formatted with the current culture. Column 4 of each line is the text.
            Assert.Equal(new[] { text + "9999-9999", text + 48.5 + "-" + 6.25 }, OfficeReceived("sendmessage2").Select(l => l.Split('\t')[4]));
            Assert.All(Messages(), m => Assert.True(m.Emis && m.Sens == "E"));
            // Each confirmed alert places one call to the distress contact's number.
            Assert.Equal(2, PrintedLines().Count(l => l == "[start] android.intent.action.CALL tel:0699"));
            // Without a distress contact the alert still goes out, and the worker is told the call was not placed.
            new ClassDataBD().database.DeleteAll<TELCONTACT>();
            Do("tap DATI");
            // Yes is repeated until an alert shows, since the error only appears once the send has
            // run.
            Assert.Contains("ALERT Erreur: L'appel de détresse n'a pas pu être passé [OK]", Until("ALERT", "yes"));
            // A third line proves the alert was still sent with no distress contact.
            Assert.Equal(3, OfficeReceived("sendmessage2").Length);
        }

        [Fact]
        public void TheEmergencyAndStructureNumbersAreCalledAfterConfirming()
        {
            Store();
            var bd = new ClassDataBD();
            // "U" contacts go on the emergency page and "S" contacts on the structure page;
            // Astreinte has no number.
            bd.inserttelcontact("SAMU", "15", "", "U", "");
            bd.inserttelcontact("Bureau", "0380", "", "S", "");
            bd.inserttelcontact("Astreinte", "", "", "S", "");
            Start();
            // Each contact shows its name and its number as two tappable items on one line.
            Assert.Equal("== FormUrgence ==\n[1] SAMU | [2] 15\n", Do("tap Urgence"));
            Assert.Contains("ALERT : Confirmer l'appel [Oui] [Annuler]", Do("tap 15"));
            Do("yes");
            Do("back");
            // The contact without a number still takes item 4, with empty text.
            Assert.Equal("== FormStructure ==\n[1] Bureau | [2] 0380\n[3] Astreinte | [4] \n", Do("tap Appeler la structure"));
            Do("tap 0380");
            Do("yes");
            // An empty number gives an alert instead of a call, so only two calls are started in
            // all.
            Assert.Contains("ALERT Alerte: Pas de numéro enregistré [OK]", Do("tap 4"));
            Assert.Equal(new[] { "[start] android.intent.action.CALL tel:15", "[start] android.intent.action.CALL tel:0380" },
                PrintedLines().Where(l => l.StartsWith("[start]")));
        }

        [Fact]
        public void TheDirectorySearchesDialsAndOpensAContact()
        {
            Store(c => { c.TelTout = true; c.DetailClient = 1; });
            Start();
            // An empty directory cannot be sorted: the error is shown, and the search still works.
            Assert.Contains("ALERT Erreur: Erreur de récupération du répertoire [OK]", Do("tap Répertoire"));
            Do("ok");
            // View 1 is the search box; typing into the empty directory still works.
            Assert.StartsWith("== FormRepertoire ==", Do("type 1 u"));
            Do("back");
            var bd = new ClassDataBD();
            // Client ("C") and structure ("S") contacts are listed, while the "U" one is not, as
            // the expected text below shows.
            bd.inserttelcontact("Martin Paul", "0622", "", "C", "P2");
            bd.inserttelcontact("Dupont Jean", "0611", "0612", "C", "P1");
            bd.inserttelcontact("Bureau", "0380", "", "S", "");
            bd.inserttelcontact("SAMU", "15", "", "U", "");
            bd.insertPlAide("P1", "MARTIN Luc", "3 rue Haute", "", "", "57000", "Metz");
            // Names are grouped by first letter under header lines that take no number. The search
            // box, Tous les contacts and Composer take 1 to 3, so the names are 4 to 6.
            var all = "[2] Tous les contacts\n[3] Composer\n-- B --\n[4] Bureau\n-- D --\n[5] Dupont Jean\n-- M --\n[6] Martin Paul\n";
            Assert.EndsWith(all, Do("tap Répertoire"));
            // With "u" typed only the two client contacts stay, and Bureau goes although its name
            // holds a u.
            Assert.EndsWith("[3] Composer\n-- D --\n[4] Dupont Jean\n-- M --\n[5] Martin Paul\n", Do("type 1 u"));
            Assert.EndsWith(all, Do("tap Tous les contacts"));
            // Composer opens the dialler with an empty tel: URI, printed as "[open] tel:".
            Do("tap Composer");
            Assert.Equal("== FormContact ==\nDupont Jean\n[1] 0611\n[2] 0612\n[3] Informations\n", Do("tap Dupont Jean"));
            // Here a number is called straight away with no confirmation alert, unlike on the
            // emergency and structure pages.
            Do("tap 0612");
            var screen = Do("tap Informations");
            // Informations shows client record P1, the client code this contact was inserted with.
            Assert.StartsWith("== FormInfoPlanning ==\nMARTIN Luc\n3 rue Haute 57000 Metz\n", screen);
            Assert.Equal(new[] { "[open] tel:", "[start] android.intent.action.CALL tel:0612" }, PrintedLines().Where(l => l.StartsWith("[open]") || l.StartsWith("[start]")));
        }

        [Fact]
        public void RempliMessagesTakesAllTheWorkersMessagesThenOnlyNewReceivedOnes()
        {
            Store();
            var bd = new ClassDataBD();
            bd.insertmessage(new DateTime(2024, 5, 2, 9, 0, 0), "R", "Rappel", true, 0, true, "Bureau", false, "A12");
            bd.insertmessage(new DateTime(2024, 5, 2, 9, 5, 0), "E", "Reçu", false, 0, true, null, true, "A12");
            bd.insertmessage(new DateTime(2024, 5, 2, 9, 6, 0), "R", "Autre aidant", false, 0, true, "Bureau", false, "B7");
            // A list that first loaded empty takes the received messages that come later.
            var empty = new ViewModelMessagerie { Vmm = new System.Collections.ObjectModel.ObservableCollection<ViewModelMessagerie>() };
            // With Vmm already set, only A12's received messages are added; the sent one and B7's
            // are skipped.
            empty.RempliMessages();
            Assert.Equal(new[] { "Rappel" }, empty.Vmm.Select(m => m.TXTMsg));
            // A fresh view model takes all of A12's messages, received and sent, oldest first.
            var vm = new ViewModelMessagerie();
            vm.RempliMessages();
            Assert.Equal(new[] { "Rappel", "Reçu" }, vm.Vmm.Select(m => m.TXTMsg));
            // The first message, inserted with the fourth argument true, gets a red background and
            // white text; the second keeps black text.
            Assert.Equal((Xamarin.Forms.Color.Red, Xamarin.Forms.Color.White), (vm.Vmm[0].CouleurBack, vm.Vmm[0].CouleurTxt));
            Assert.Equal(Xamarin.Forms.Color.Black, vm.Vmm[1].CouleurTxt);

            // One later sent message and one later received message. The next fill appends only
            // the received one.
            bd.insertmessage(new DateTime(2024, 5, 2, 10, 0, 0), "E", "Envoyé", false, 0, false, null, true, "A12");
            bd.insertmessage(new DateTime(2024, 5, 2, 10, 5, 0), "R", "Nouveau", false, 0, true, "Paul", false, "A12");
            vm.RempliMessages();
            Assert.Equal(new[] { "Rappel", "Reçu", "Nouveau" }, vm.Vmm.Select(m => m.TXTMsg));
            // The sender shows as "De: " followed by its name.
            Assert.Equal("De: Paul", vm.Vmm[2].UserBO);
        }

        [Fact]
        public void TheDirectoryIsGroupedByFirstLetterAndTelToutSetsItsLayout()
        {
            Store();
            var bd = new ClassDataBD();
            bd.inserttelcontact("Martin Paul", "0622", "", "C", "P2");
            bd.inserttelcontact("Durand Ann", "0633", "", "C", "P3");
            bd.inserttelcontact("Bureau", "0380", "", "S", "");
            bd.inserttelcontact("Dupont Jean", "0611", "", "C", "P1");
            bd.inserttelcontact("SAMU", "15", "", "U", "");
            var vm = new ViewModelUrgence();
            // Fills the contacts, sorts and groups them, then sets the layout values from the
            // stored configuration.
            vm.RempliClients();
            vm.triContact();
            vm.RempliStructure();
            // Groups follow the first letter, and names are sorted within a group: Dupont comes
            // before Durand although inserted after. The "U" contact is left out.
            Assert.Equal(new[] { "B:Bureau", "D:Dupont Jean,Durand Ann", "M:Martin Paul" },
                vm.ContactsGrouped.Select(g => g.Key + ":" + string.Join(",", g.Select(c => c.NomPrenomContact))));
            // With TelTout off this gives Columnspan 2, Visible false and AppelLibre 2; turning it
            // on and filling again gives 1, true and 1.
            Assert.Equal((2, false, 2), (vm.Columnspan, vm.Visible, vm.AppelLibre));

            var config = bd.GetTelConfig();
            config.TelTout = true;
            bd.database.Update(config);
            vm.RempliClients();
            vm.RempliStructure();
            Assert.Equal((1, true, 1), (vm.Columnspan, vm.Visible, vm.AppelLibre));
        }

        [Fact]
        public void TheOfficeReceivesEachQueuedMessageOnce()
        {
            Store();
            var bd = new ClassDataBD();
            // Inserted out of order: Second at 9:05 before Premier at 9:00, plus a received
            // message that must not be sent.
            bd.insertmessage(new DateTime(2024, 5, 2, 9, 5, 0), "E", "Second", false, 0, false, null, true, "A12");
            bd.insertmessage(new DateTime(2024, 5, 2, 9, 0, 0), "E", "Premier", true, 4, false, null, true, "A12");
            bd.insertmessage(new DateTime(2024, 5, 2, 8, 0, 0), "R", "Reçu", false, 0, true, "Bureau", false, "A12");
            var service = new Class1Myservice();
            // The second call sends nothing more, so each queued message goes out once.
            service.domessagesend(bd, new Service1 { Url = Office }, "S1", "ID1", "A12");
            service.domessagesend(bd, new Service1 { Url = Office }, "S1", "ID1", "A12");
            // Lines go oldest first. Each carries the three identifiers passed to domessagesend,
            // an empty column, the text, and the two stored values: true and 4 for Premier, false
            // and 0 for Second.
            Assert.Equal(new[] { "S1\tID1\tA12\t\tPremier\tTrue\t4", "S1\tID1\tA12\t\tSecond\tFalse\t0" }, OfficeReceived("sendmessage2"));
            Assert.All(Messages(), m => Assert.True(m.Emis));
        }
    }
}
