/*
 * Runs as an Android service that, once it has received enough start commands, shows a toast and
 * syncs the phone's local data with a remote web service on a background thread, then stops
 * itself. Each sync entry point reads the web service address and structure code from the local
 * Telws row, the device id from TelephonyManager and the current aidant code from TelConfig, then
 * calls do* steps. Each step fetches tab-separated text, splits it into lines on '\r', and applies
 * each line to local tables according to an action code held in one of its fields. dorefresh
 * chains the full sequence, doselectrefresh runs one step chosen by key, and dofirstconf wipes
 * local data before fetching the config. The class also holds kiosk helpers that kill foreign
 * foreground apps, notification helpers and reflection-based mobile-data helpers.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Widget;
using DorneVel;
using DorneVel.Droid;
using DorneVel.Droid.weblorralio;
using Java.Lang;
using Java.Lang.Reflect;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace DorneVel.Droid
{
    // ここのIntentFilterに書いたサービスの名前と
    // intent.SetAction()メソッドで指定したサービスの名前が合致するサービスが実行される
    [Service]
    [IntentFilter(new string[] { "DorneVel.Class1Myservice" })]

    public class Class1Myservice : IntentService
    {


        // OnStartCommand compares this counter with 2 and increases it until it reaches 2. It
        // belongs to the service instance, so a newly created instance starts counting from 0
        // again.
        public int firstpass = 0;
        Java.Lang.Thread t;
        // Set to the service itself in OnStartCommand. isInBackground and restoreApp read it, so
        // they need a start command to have run first; until then it is null.
        Context ctx;
        // Holds the binder made by the most recent OnBind call.
        IBinder binder;
        // Set true on every start command and set false when the local getblok value reads NON
        // after a sync has been launched.
        bool running = false;

        public Class1Myservice()
        {

        }

        private static long INTERVAL = 2;
        // Key that isKioskModeActive looks up in the app's default shared preferences.
        private static string PREF_KIOSK_MODE = "pref_kiosk_mode";



        protected override void OnHandleIntent(Intent intent)
        {
        }


        // Brings the home screen to the front, then asks ActivityManager to kill the given
        // package's background processes. The order matters because KillBackgroundProcesses only
        // affects processes the system counts as background, so the app that was on top must first
        // be pushed behind the launcher. NewTask is needed because the activity is started from a
        // service and not from an activity. The call needs the KILL_BACKGROUND_PROCESSES
        // permission, and it does not report whether anything was killed.
        public void KillApplication(string KillPackage)
        {

            ActivityManager activityManager = (ActivityManager)GetSystemService(Context.ActivityService);
            Intent startMain = new Intent(Intent.ActionMain);
            startMain.AddCategory(Intent.CategoryHome);
            startMain.SetFlags(ActivityFlags.NewTask);
            StartActivity(startMain);

            activityManager.KillBackgroundProcesses(KillPackage);//Killing the package
        }
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum]
            StartCommandFlags flags, int startId)
        {
            running = true;
            this.ctx = this;
            try
            {
                // The first two start commands only increase firstpass; work begins on the third.
                // Once firstpass is 2 it is never increased again, so every later start runs
                // DoWork. Any exception in this block is swallowed, and the result is always
                // NotSticky.
                if (firstpass == 2)
                {
                    DoWork();

                    // DoWork returns as soon as its thread has started, so this read of the local
                    // database runs while the sync may still be writing on that thread. A value of
                    // NON clears running. Any other value leaves running true, and so does an
                    // exception, because the catch below swallows it.
                    ClassDataBD maBDD = new ClassDataBD();
                    if (maBDD.getblok() == "NON")
                    {
                        running = false;
                    }

                }
                else
                {
                    firstpass++;
                }

            }
            catch (System.Exception e)
            { }
            finally
            {
            }
            // With NotSticky, a service killed by the system is not recreated until another start
            // command arrives. The base OnStartCommand is not called, so IntentService's own queue
            // never passes these intents to OnHandleIntent.
            return StartCommandResult.NotSticky;

        }

        public void affichnavbar()
        {
        }
        public bool isKioskModeActive(Context context)
        {
            // Returns false when the key has never been written.
            return PreferenceManager.GetDefaultSharedPreferences(context).GetBoolean(PREF_KIOSK_MODE, false);
        }
        // Reads the package of the topmost running task and kills it through KillApplication,
        // unless that package is this app or one of the allowed packages. GetRunningTasks(1) asks
        // for at most one task, and tasks[0] throws if the list comes back empty. Uses ctx, so it
        // depends on OnStartCommand having run.
        private bool isInBackground()
        {
            ActivityManager am = (ActivityManager)this.ctx.GetSystemService(Context.ActivityService);
            IList<ActivityManager.RunningTaskInfo> tasks = am.GetRunningTasks(1);
            ComponentName componentInfo = tasks[0].TopActivity;
            // Packages left alone are this app, the maps app, the dialer, the company portal and
            // system UI. The comparisons are exact, ordinal string matches.
            if (!this.ctx.ApplicationContext.PackageName.Equals(componentInfo.PackageName) && !(componentInfo.PackageName == "com.google.android.apps.maps") && !(componentInfo.PackageName == "com.android.dialer") && !(componentInfo.PackageName == "com.microsoft.windowsintune.companyportal") && !(componentInfo.PackageName == "com.android.systemui"))

            {
                KillApplication(componentInfo.PackageName);

            }


            // The result only says whether this app is on top, so it is also true for an allowed
            // package. For example, with the dialer on top nothing is killed and the result is
            // true. With an unlisted package on top, that package is killed and the result is
            // true. With this app on top, nothing is killed and the result is false.
            return !this.ctx.ApplicationContext.PackageName.Equals(componentInfo.PackageName);
        }

        private void handleKioskMode()
        {
            // Called only for the kill side effect; the boolean result is dropped.
            isInBackground();
        }

        private void restoreApp()
        {
            // NewTask is required because the activity is started from the service's context,
            // which has no task of its own to place it in.
            Intent i = new Intent(ctx, typeof(App));
            i.SetFlags(ActivityFlags.NewTask);
            ctx.StartActivity(i);

        }


        // Puts the service in the foreground with an ongoing notification; tapping it opens
        // MainActivity. StartForeground needs a non-zero id. Id 64 differs from the id 0 that
        // SendNotification posts under, so the two notifications do not replace each other.
        private void StartServiceInForeground()
        {
            Notification notification = new Notification(Resource.Drawable.icon, "Information LorraLio");
            // Request code 0 and flags 0 mean that an existing matching PendingIntent for
            // MainActivity is reused as it is.
            var pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);
            notification.SetLatestEventInfo(this, "Information LorraLio", "Service", pendingIntent);
            this.StartForeground(64, notification);
        }

        // Posts the notification under id 0 with fixed text. Both overloads use id 0 and no tag,
        // so each call replaces whatever either overload posted last.
        public void SendNotification()
        {
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            Notification notification = new Notification(Resource.Drawable.icon, "Information LorraLio");
            // Tapping the notification opens the app.
            var pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);
            notification.SetLatestEventInfo(this, "Information LorraLio", "Service OK", pendingIntent);
            notificationManager.Notify(0, notification);
        }


        // Same as the parameterless overload, but shows the text the caller passes in; it still
        // uses id 0, so it replaces the previous one.
        public void SendNotification(string messages)
        {
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            Notification notification = new Notification(Resource.Drawable.icon, "Information LorraLio");
            var pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);
            notification.SetLatestEventInfo(this, "Information LorraLio", messages, pendingIntent);
            notificationManager.Notify(0, notification);
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        // Replaces the single local config row with the tab-separated record returned by
        // getconfigsalarie. An empty or whitespace reply leaves local config untouched. The record
        // needs at least 21 fields, and the int fields must parse. Otherwise the exception is
        // swallowed, and if it comes after delconf, the old config is put back.
        public void doconf(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            // The snapshot is taken before anything changes, so the catch block can put the row
            // back if the update fails partway through.
            TelConfig ancienneconfig = bd.GetTelConfig();
            try
            {


                string retourconfaidant = servi.getconfigsalarie(mastruct, idphone, codeaidantencours);
                // A null reply throws on Trim and is caught before anything is deleted, so the old
                // config row stays in place.
                if (retourconfaidant.Trim() != "")
                {
                    // The reply is split on tabs only. A record with fewer than 15 fields throws
                    // at the field 14 check, which happens before updatetelws and delconf, so
                    // local data is untouched.
                    string[] tabretour = retourconfaidant.Split('\t');
                    string mypapurl = "";
                    // Field 14 holds the structure name, stored by updatetelws as NomStruct. It is
                    // written even when empty, so an empty field 14 stores "".
                    if (tabretour[14] != null)
                    {
                        if (tabretour[14].Replace("\n", "").TrimEnd() != "")
                        {
                            mypapurl = tabretour[14].Replace("\n", "").TrimEnd();
                        }
                    }
                    // This runs before delconf, so the value from field 14 stays written even when
                    // a later field fails to parse and the old config is restored.
                    bd.updatetelws(mypapurl);

                    // All four branches below call delconf and then insertTelConfig with identical
                    // arguments, so the outcome does not depend on codeaidantencours or on field
                    // 0. Field 14 is never passed to insertTelConfig; codeaidantencours takes its
                    // position, even when it is empty.
                    if (codeaidantencours != "")
                    {
                        if (codeaidantencours.TrimEnd() != tabretour[0].TrimEnd())
                        {
                            if (tabretour[0].TrimEnd() == "")
                            {
                                // delconf runs before the insert's arguments are evaluated. A
                                // non-numeric value in field 5, 7, 9, 10, 15, 16 or 18, or a
                                // record shorter than 21 fields, therefore throws with the table
                                // already empty. For example, if field 7 holds x, int.Parse throws
                                // after the delete, and the catch reinserts the snapshot if it
                                // then finds no config.
                                bd.delconf();
                                bd.insertTelConfig(tabretour[0], bd.rtbool(tabretour[1]), tabretour[2],
                                                    bd.rtbool(tabretour[3]), bd.rtbool(tabretour[4]),
                                                    int.Parse(tabretour[5]), bd.rtbool(tabretour[6]),
                                                    int.Parse(tabretour[7]), bd.rtbool(tabretour[8]),
                                                    int.Parse(tabretour[9]), int.Parse(tabretour[10]),
                                                    bd.rtbool(tabretour[11]), bd.rtbool(tabretour[12]),
                                                    bd.rtbool(tabretour[13]), codeaidantencours,
                                        int.Parse(tabretour[15]), int.Parse(tabretour[16]), bd.rtbool(tabretour[17]),
                                        int.Parse(tabretour[18]), bd.rtbool(tabretour[19]), bd.rtbool(tabretour[20]));
                            }
                            else
                            {
                                bd.delconf();
                                bd.insertTelConfig(tabretour[0], bd.rtbool(tabretour[1]), tabretour[2],
                                                    bd.rtbool(tabretour[3]), bd.rtbool(tabretour[4]),
                                                    int.Parse(tabretour[5]), bd.rtbool(tabretour[6]),
                                                    int.Parse(tabretour[7]), bd.rtbool(tabretour[8]),
                                                    int.Parse(tabretour[9]), int.Parse(tabretour[10]),
                                                    bd.rtbool(tabretour[11]), bd.rtbool(tabretour[12]),
                                                    bd.rtbool(tabretour[13]), codeaidantencours,
                                        int.Parse(tabretour[15]), int.Parse(tabretour[16]), bd.rtbool(tabretour[17]),
                                        int.Parse(tabretour[18]), bd.rtbool(tabretour[19]), bd.rtbool(tabretour[20]));
                            }
                        }
                        else
                        {
                            bd.delconf();
                            bd.insertTelConfig(tabretour[0], bd.rtbool(tabretour[1]), tabretour[2],
                                                bd.rtbool(tabretour[3]), bd.rtbool(tabretour[4]),
                                                int.Parse(tabretour[5]), bd.rtbool(tabretour[6]),
                                                int.Parse(tabretour[7]), bd.rtbool(tabretour[8]),
                                                int.Parse(tabretour[9]), int.Parse(tabretour[10]),
                                                bd.rtbool(tabretour[11]), bd.rtbool(tabretour[12]),
                                                bd.rtbool(tabretour[13]), codeaidantencours,
                                int.Parse(tabretour[15]), int.Parse(tabretour[16]), bd.rtbool(tabretour[17]),
                                int.Parse(tabretour[18]), bd.rtbool(tabretour[19]), bd.rtbool(tabretour[20]));
                        }
                    }
                    else
                    {
                        bd.delconf();
                        bd.insertTelConfig(tabretour[0], bd.rtbool(tabretour[1]), tabretour[2],
                                            bd.rtbool(tabretour[3]), bd.rtbool(tabretour[4]),
                                            int.Parse(tabretour[5]), bd.rtbool(tabretour[6]),
                                            int.Parse(tabretour[7]), bd.rtbool(tabretour[8]),
                                            int.Parse(tabretour[9]), int.Parse(tabretour[10]),
                                            bd.rtbool(tabretour[11]), bd.rtbool(tabretour[12]),
                                            bd.rtbool(tabretour[13]), codeaidantencours,
                                int.Parse(tabretour[15]), int.Parse(tabretour[16]), bd.rtbool(tabretour[17]),
                                int.Parse(tabretour[18]), bd.rtbool(tabretour[19]), bd.rtbool(tabretour[20]));

                    }




                }
            }
            catch (System.Exception e)
            {
                // The snapshot is restored only when it exists and the table is now empty. A
                // failure before delconf leaves the old row present, so nothing is inserted twice.
                // When there was no config to begin with, a failed first config leaves the table
                // empty.
                if (ancienneconfig != null && bd.GetTelConfig() == null)
                {
                    bd.database.Insert(ancienneconfig);
                }
            }
        }
        // Applies the server's changes to the local aidant list. Fields 0 and 1 are joined with a
        // space to form PLANomPrenom, field 2 is the code and field 4 the action code. A inserts a
        // new row, M calls updatetelsalarie with the name and code, S calls supprunplaidant with
        // the code, and any other code is ignored. There is no try here, so a line with fewer than
        // five fields throws out of the method and the lines after it are not applied.
        public void dosala(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            string resusala = servi.getsalarie(mastruct, idphone);

            // When lines end in '\r\n', every line after the first begins with '\n', which TrimEnd
            // does not remove; this is why the leading fields get Replace("\n"). For example,
            // NOM\tP\t12\tx\tA followed by '\r\n' and then NOM2\tQ\t13\tx\tS and a final '\r\n'
            // splits into the first record, '\nNOM2…', and a last piece '\n'.
            string[] tabressalarie = resusala.Split('\r');
            foreach (string ligne in tabressalarie)
            {
                string[] Allinfos = ligne.Split('\t');
                // A first field that trims to empty skips the piece. This covers the '\n' left
                // after the final '\r' and an entirely empty reply.
                if (Allinfos[0].TrimEnd() != "")
                {
                    switch (Allinfos[4].TrimEnd())
                    {
                        case "A":
                            TELPLAIDANT salarie = new TELPLAIDANT();
                            salarie.PLANomPrenom = Allinfos[0].TrimEnd().Replace("\n", "") + " " + Allinfos[1].TrimEnd().Replace("\n", "");
                            salarie.PLACode = Allinfos[2].TrimEnd();
                            // Only the name and code are set here; the other TELPLAIDANT members
                            // keep their default values.
                            bd.database.Insert(salarie);
                            break;
                        case "M":
                            bd.updatetelsalarie(Allinfos[0].TrimEnd().Replace("\n", "") + " " + Allinfos[1].TrimEnd().Replace("\n", ""), Allinfos[2].TrimEnd());
                            break;
                        case "S":
                            bd.supprunplaidant(Allinfos[2].TrimEnd());
                            break;
                    }
                }
            }
        }
        // Syncs clients using the same line format, with the action code in field 8. Field 0 is
        // the client code, field 1 the name, fields 3 to 5 the address lines, field 6 PleCP and
        // field 7 PleVill; field 2 is not read. M calls updatetelclient with the name first and
        // the code second, and S deletes by code. As in dosala there is no per-line try, so one
        // short line ends the method.
        private void doclient(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            string resuclient = servi.getclient(mastruct, idphone);
            string[] tabresclient = resuclient.Split('\r');
            foreach (string ligne in tabresclient)
            {
                string[] Allinfos = ligne.Split('\t');
                if (Allinfos[0].TrimEnd() != "")
                {
                    switch (Allinfos[8].TrimEnd())
                    {
                        case "A":
                            TELPLAIDE client = new TELPLAIDE();
                            client.PLECode = Allinfos[0].TrimEnd().Replace("\n", "");
                            client.PLENomPrenom = Allinfos[1].TrimEnd().Replace("\n", "");
                            client.PleAd1 = Allinfos[3].TrimEnd().Replace("\n", "");
                            client.PleAd2 = Allinfos[4].TrimEnd().Replace("\n", "");
                            client.PleAd3 = Allinfos[5].TrimEnd().Replace("\n", "");
                            client.PleCP = Allinfos[6].TrimEnd().Replace("\n", "");
                            client.PleVill = Allinfos[7].TrimEnd().Replace("\n", "");
                            bd.database.Insert(client);
                            break;
                        case "M":
                            bd.updatetelclient(Allinfos[1].TrimEnd().Replace("\n", ""),
                                            Allinfos[0].TrimEnd().Replace("\n", ""),
                                            Allinfos[3].TrimEnd().Replace("\n", ""),
                                            Allinfos[4].TrimEnd().Replace("\n", ""),
                                            Allinfos[5].TrimEnd().Replace("\n", ""),
                                            Allinfos[6].TrimEnd().Replace("\n", ""),
                                            Allinfos[7].TrimEnd().Replace("\n", ""));

                            break;
                        case "S":
                            bd.supprunclient(Allinfos[0].TrimEnd().Replace("\n", ""));
                            break;
                    }
                }
            }
        }
        // Syncs acts for the current aidant, with the action code in field 3. Each line has its
        // own try, so a malformed line is skipped and the loop continues with the next one.
        public void doactes(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            string resuacte = servi.getactes2(mastruct, idphone, codeaidantencours);
            string[] tabresacte = resuacte.Split('\r');
            foreach (string ligne in tabresacte)
            {
                string[] Allinfos = ligne.Split('\t');
                if (Allinfos[0].TrimEnd() != "")
                {
                    try
                    {
                        switch (Allinfos[3].TrimEnd())
                        {
                            case "A":
                                TELACTE acte = new TELACTE();
                                acte.Actecode = Allinfos[0].TrimEnd().Replace("\n", "");
                                acte.ActeDesc = Allinfos[1].TrimEnd();
                                // When field 2 is exactly 1, both ActSaiMesure and ActSaiQte are
                                // turned on. Any other value, including 0 or empty, turns both
                                // off. The M case does not use this test; it passes field 2
                                // through rtbool for both flags.
                                if (Allinfos[2].TrimEnd() == "1")
                                {
                                    acte.ActSaiMesure = true;
                                    acte.ActSaiQte = true;
                                }
                                else
                                {
                                    acte.ActSaiMesure = false;
                                    acte.ActSaiQte = false;
                                }
                                bd.database.Insert(acte);
                                break;
                            case "M":
                                bd.updatetelacte(Allinfos[0].TrimEnd(), Allinfos[1].TrimEnd(), bd.rtbool(Allinfos[2].TrimEnd()), bd.rtbool(Allinfos[2].TrimEnd()));
                                break;
                            case "S":
                                bd.supprunacte(Allinfos[0].TrimEnd());
                                break;
                        }
                    }
                    catch (System.Exception e)
                    { }
                }
            }
        }

        // Calls reinitmyplan on the server first and delPlanningETplanacte locally second. If the
        // server call throws, the local delete never runs and the exception reaches the caller. In
        // doselectrefresh, the CLEARPLAN key follows this with a fresh planning download.
        public void doclear(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            servi.reinitmyplan(mastruct, idphone);
            bd.delPlanningETplanacte();
        }

        // Syncs contacts, with the action code in field 4; field 3 is not read. Field 0 is the
        // name, fields 1 and 2 the phone numbers, field 5 TypeContact and field 6 Plecode. S
        // deletes by name and Plecode together. Each line has its own try, so a bad line is
        // skipped and the loop continues.
        public void docontact(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            string resucontact = servi.getcontact(mastruct, idphone, codeaidantencours);
            string[] tabrescontact = resucontact.Split('\r');
            foreach (string ligne in tabrescontact)
            {
                string[] Allinfos = ligne.Split('\t');
                if (Allinfos[0].TrimEnd() != "")
                {
                    try
                    {
                        switch (Allinfos[4].TrimEnd())
                        {
                            case "A":
                                TELCONTACT contact = new TELCONTACT();
                                contact.NomPrenomContact = Allinfos[0].TrimEnd().Replace("\n", "");
                                contact.Telephone1 = Allinfos[1].TrimEnd().Replace("\n", "");
                                contact.Telephone2 = Allinfos[2].TrimEnd().Replace("\n", "");
                                contact.TypeContact = Allinfos[5].TrimEnd().Replace("\n", "");
                                contact.Plecode = Allinfos[6].TrimEnd().Replace("\n", "");
                                // FirstLetter is built by removing '*' and '\n', trimming the end
                                // and taking the first character. For example, '\n*Abc ' becomes
                                // A. A name that is empty after this stripping makes Substring
                                // throw; the per-line catch then skips the contact, so it is not
                                // inserted. Only the A case sets FirstLetter; M does not change
                                // it.
                                contact.FirstLetter = Allinfos[0].Replace("*", "").Replace("\n", "").TrimEnd().Substring(0, 1);
                                bd.database.Insert(contact);
                                break;
                            case "M":
                                bd.updatetelcontact(Allinfos[0].TrimEnd().Replace("\n", ""),
                                                    Allinfos[1].TrimEnd().Replace("\n", ""),
                                                    Allinfos[2].TrimEnd().Replace("\n", ""),
                                                    Allinfos[5].TrimEnd().Replace("\n", ""),
                                                    Allinfos[6].TrimEnd().Replace("\n", ""));
                                break;
                            case "S":
                                bd.suppruncontact(Allinfos[0].TrimEnd().Replace("\n", ""), Allinfos[6].TrimEnd().Replace("\n", ""));
                                break;
                        }
                    }
                    catch (System.Exception e)
                    { }
                }
            }
        }
        // Syncs motif rows, with the action code in field 4. Fields 0 and 1 are parsed as integers
        // into ID and OrdreMotif; a non-numeric value throws and the per-line catch skips that
        // line. For M, the two text arguments are passed as field 3 and then field 2, the reverse
        // of their order in the line. S passes field 0 as text.
        public void docgetmotif(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {

            string resumotif = servi.getsmotifs2(mastruct, idphone, codeaidantencours);
            string[] tabresmotif = resumotif.Split('\r');
            foreach (string ligne in tabresmotif)
            {
                string[] Allinfos = ligne.Split('\t');
                if (Allinfos[0].TrimEnd() != "")
                {
                    try
                    {
                        switch (Allinfos[4].TrimEnd())
                        {
                            case "A":
                                TELMotifRappel motif = new TELMotifRappel();
                                motif.ID = int.Parse(Allinfos[0].TrimEnd().Replace("\n", ""));
                                motif.OrdreMotif = int.Parse(Allinfos[1].TrimEnd().Replace("\n", ""));
                                motif.TypeMotif = Allinfos[2].TrimEnd().Replace("\n", "");
                                motif.SujetDesc = Allinfos[3].TrimEnd().Replace("\n", "");
                                bd.database.Insert(motif);
                                break;
                            case "M":
                                bd.updatetelmotifs(int.Parse(Allinfos[0].TrimEnd().Replace("\n", "")), int.Parse(Allinfos[1].TrimEnd().Replace("\n", "")), Allinfos[3].TrimEnd().Replace("\n", ""), Allinfos[2].TrimEnd().Replace("\n", ""));
                                break;
                            case "S":
                                bd.supprunmotif(Allinfos[0].TrimEnd().Replace("\n", ""));
                                break;
                        }
                    }
                    catch (System.Exception e)
                    { }
                }
            }
        }
        // Downloads info rows for one client through myplanfmissionmodal. The action code is in
        // field 2, and only A and M are handled. Field 0 goes to FMaide and field 1 to FMinfotech,
        // and A stamps both dates with the current local time.
        public void docgetfichetech(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours, string client)
        {

            string resuinfotech = servi.myplanfmissionmodal(mastruct, idphone, codeaidantencours, client);
            string[] tabinfotech = resuinfotech.Split('\r');
            foreach (string ligne in tabinfotech)
            {
                string[] Allinfos = ligne.Split('\t');
                if (Allinfos[0].TrimEnd() != "")
                {
                    try
                    {
                        switch (Allinfos[2].TrimEnd())
                        {
                            case "A":
                                TELPLAIDEINFO latech = new TELPLAIDEINFO();
                                latech.FMinfotech = Allinfos[1].TrimEnd().Replace("\n", "");
                                latech.FMdateMAJ = System.DateTime.Now;
                                latech.FMsynchro = System.DateTime.Now;
                                latech.FMaide = Allinfos[0].TrimEnd().Replace("\n", "");
                                bd.database.Insert(latech);
                                break;
                            case "M":
                                bd.updatetelplaideinfo(Allinfos[0].TrimEnd().Replace("\n", ""), Allinfos[1].TrimEnd().Replace("\n", ""));
                                break;
                        }
                    }
                    catch (System.Exception e)
                    { }
                }
                else
                {
                    // This runs for every piece whose first field is blank. A reply ending in
                    // '\r', or an empty reply, produces such a piece. For example, x\tinfo\tA
                    // followed by '\r' inserts one row, and the empty trailing piece then triggers
                    // this call once.
                    bd.updatetelplaideinfodemande(client);
                }
            }
        }
        // Syncs access rows, with the action code in field 3. Field 0 goes to FMaide, field 1 to
        // FMclescode and field 2 to FMindications. M passes field 2 before field 1, and S lines
        // change nothing.
        public void docgetplanmission(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {

            string resuacces = servi.myplanfmission(mastruct, idphone, codeaidantencours);
            string[] tabacces = resuacces.Split('\r');
            foreach (string ligne in tabacces)
            {
                string[] Allinfos = ligne.Split('\t');
                if (Allinfos[0].TrimEnd() != "")
                {
                    try
                    {
                        switch (Allinfos[3].TrimEnd())
                        {
                            case "A":
                                TELPLAIDEACCESS acces = new TELPLAIDEACCESS();
                                acces.FMaide = Allinfos[0].TrimEnd().Replace("\n", "");
                                acces.FMclescode = Allinfos[1].TrimEnd().Replace("\n", "");
                                acces.FMindications = Allinfos[2].TrimEnd().Replace("\n", "");
                                bd.database.Insert(acces);
                                break;
                            case "M":
                                bd.updatetelaideaccess(Allinfos[0].TrimEnd().Replace("\n", ""), Allinfos[2].TrimEnd().Replace("\n", ""), Allinfos[1].TrimEnd().Replace("\n", ""));
                                break;
                            case "S":
                                break;
                        }
                    }
                    catch (System.Exception e)
                    { }
                }
            }
        }

        // Makes two passes against the server, each in its own try, so a failure in the first pass
        // still lets the second one run. In both passes the action code is in field 8, the client
        // code in field 0, the start time in field 5 and the duration in minutes in field 6. A
        // lines insert planning rows and S lines delete them. Only the second pass sets Couleur.
        public void dogetplan(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            string resuplanning;
            try
            {
                int cptsuppr = 0;
                // In this pass each line has its own try, so a bad line is skipped and counting
                // continues.
                resuplanning = servi.myplansuppr(mastruct, idphone, codeaidantencours);
                string[] tabresplanning = resuplanning.Split('\r');
                foreach (string ligne in tabresplanning)
                {
                    string[] Allinfos = ligne.Split('\t');
                    if (Allinfos[0].TrimEnd() != "")
                    {
                        try
                        {
                            switch (Allinfos[8].TrimEnd())
                            {
                                case "A":
                                    TELPLANNING planning = new TELPLANNING();
                                    planning.Plecode = Allinfos[0].TrimEnd().Replace("\n", "");
                                    planning.Placode = codeaidantencours;
                                    planning.DateDeb = DateTime.Parse(Allinfos[5].TrimEnd());
                                    // Worked example: a start of 08:30 with duration 45 gives
                                    // tickJour at 00:00 of that day, tickdatedeb at 08:30 and
                                    // tickdatefin at 09:15. DateTime.Parse uses the device's
                                    // current culture, so a date text that this culture cannot
                                    // read throws, and the line is skipped.
                                    planning.tickJour = DateTime.Parse(Allinfos[5].TrimEnd()).Date.Ticks;
                                    planning.tickdatefin = DateTime.Parse(Allinfos[5]).AddMinutes(int.Parse(Allinfos[6])).Ticks;
                                    planning.tickdatedeb = DateTime.Parse(Allinfos[5].TrimEnd()).Ticks;
                                    planning.DureePrest = int.Parse(Allinfos[6].TrimEnd());

                                    bd.database.Insert(planning);
                                    break;
                                case "S":
                                    bd.supprunplan(codeaidantencours, Allinfos[0].TrimEnd().Replace("\n", ""), DateTime.Parse(Allinfos[5].TrimEnd()));
                                    // The counter increases only after supprunplan returns, so a
                                    // deletion that throws is not counted.
                                    cptsuppr++;
                                    break;
                            }
                        }
                        catch (System.Exception e)
                        { }
                    }
                }
                // Applied deletions are recorded as a count in a planning notification row. A new
                // row is inserted when none exists; otherwise the count goes to updateNotif.
                // Nothing is recorded when no S line was applied.
                if (cptsuppr != 0)
                {
                    if (bd.GetSaveNotification("planning") == null)
                    {
                        SaveNotifications notif = new SaveNotifications();
                        notif.type = "planning";
                        notif.nbNotif = cptsuppr;
                        bd.database.Insert(notif);
                    }
                    else
                    {
                        bd.updateNotif(cptsuppr, "planning");
                    }
                }
            }
            catch (System.Exception e)
            { }
            // This second pass has no per-line try, so the first malformed line ends the pass and
            // the lines after it are not applied.
            try
            {
                resuplanning = servi.myplan(mastruct, idphone, codeaidantencours);
                string[] tabresplanning = resuplanning.Split('\r');
                foreach (string ligne in tabresplanning)
                {
                    string[] Allinfos = ligne.Split('\t');
                    if (Allinfos[0].TrimEnd() != "")
                    {
                        switch (Allinfos[8].TrimEnd())
                        {
                            case "A":
                                TELPLANNING planning = new TELPLANNING();
                                planning.Plecode = Allinfos[0].TrimEnd().Replace("\n", "");
                                planning.Placode = codeaidantencours;
                                planning.DateDeb = DateTime.Parse(Allinfos[5].TrimEnd());
                                planning.tickJour = DateTime.Parse(Allinfos[5].TrimEnd()).Date.Ticks;
                                planning.tickdatefin = DateTime.Parse(Allinfos[5]).AddMinutes(int.Parse(Allinfos[6])).Ticks;
                                planning.tickdatedeb = DateTime.Parse(Allinfos[5].TrimEnd()).Ticks;
                                planning.DureePrest = int.Parse(Allinfos[6].TrimEnd());
                                // Couleur is taken from field 9 when the line has ten or more
                                // fields; with only nine fields it is set to 0.
                                if (Allinfos.Count() > 9)
                                {
                                    planning.Couleur = Allinfos[9];
                                }
                                else
                                {
                                    planning.Couleur = "0";
                                }
                                bd.database.Insert(planning);
                                break;
                            case "S":
                                bd.supprunplan(codeaidantencours, Allinfos[0].TrimEnd().Replace("\n", ""), DateTime.Parse(Allinfos[5].TrimEnd()));
                                break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            { }
        }
        // Adds planning tasks, with the action code in field 4. Each A line finds its planning row
        // by aidant code, client code (field 0) and start time (field 1), and links the task
        // through that row's IDPLAN. The planning row must therefore already be stored, and every
        // caller here runs dogetplan first. If the lookup yields null, reading IDPLAN throws; with
        // no try in this method, processing stops at that line.
        public void dogetplantache(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            string resutache = servi.myplanact(mastruct, idphone, codeaidantencours);
            string[] tabrestache = resutache.Split('\r');
            foreach (string ligne in tabrestache)
            {
                string[] Allinfos = ligne.Split('\t');
                if (Allinfos[0].TrimEnd() != "")
                {
                    switch (Allinfos[4].TrimEnd())
                    {
                        case "A":
                            int idplan = bd.GetPlanPourInterClientunique(codeaidantencours, Allinfos[0].TrimEnd().Replace("\n", ""), DateTime.Parse(Allinfos[1].TrimEnd())).IDPLAN;
                            TELPLANACTE tache = new TELPLANACTE();
                            tache.IDPLAN = idplan;
                            // Set to 0, then overwritten from field 5 a few lines below. If field
                            // 5 fails to parse, the exception leaves the method before Insert
                            // runs.
                            tache.DureeTache = 0;
                            tache.Numacte = Allinfos[2].TrimEnd().Replace("\n", "");
                            tache.Observations = Allinfos[6].TrimEnd().Replace("\n", "");
                            tache.DureeTache = int.Parse(Allinfos[5].TrimEnd().Replace("\n", ""));
                            bd.database.Insert(tache);
                            break;
                        // S lines change nothing here.
                        case "S":
                            break;
                    }

                }
            }
        }
        // Sends each message that getMsgtosend returns, and marks it with updatemessage only when
        // the reply is exactly the sent-confirmation text. Any other reply leaves the message
        // pending for the next run. An exception from sendmessage2 stops the loop and reaches the
        // caller, so the remaining messages wait as well.
        public void domessagesend(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            System.Collections.Generic.IEnumerable<TELMsg> getmsg = bd.getMsgtosend();
            if (getmsg.Count() != 0)
            {
                foreach (TELMsg mymsg in getmsg)
                {

                    if (servi.sendmessage2(mastruct, idphone, codeaidantencours, "", mymsg.TXTMessage, mymsg.TypeRappel, mymsg.MotifRappel) == "Message(s) envoyé(s)")
                    {
                        bd.updatemessage(mymsg.ID);
                    }
                }
            }
        }
        // Sends pending pointage records, with coordinates, through sendpts2, and marks a record
        // with updatepointage only when the server returns 1. Latitude and longitude are turned
        // into a string and parsed back as decimals, both under the current culture. There is no
        // try, so the first exception stops the loop.
        public void dosendpointage(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            System.Collections.Generic.IEnumerable<TELPointage> getpointage = bd.GetPointagetosend();
            if (getpointage.Count() != 0)
            {
                foreach (TELPointage mypointage in getpointage)
                {

                    if (servi.sendpts2(mastruct, idphone, mypointage.Placode, mypointage.Plecode, mypointage.dateheure.ToString(), mypointage.type, mypointage.listeActes, decimal.Parse(mypointage.latitude.ToString()), decimal.Parse(mypointage.longitude.ToString())) == 1)
                    {
                        bd.updatepointage(mypointage.ID);
                    }
                }
            }

        }
        // Stores incoming messages, then makes a second attempt at sending pointages. In each
        // line, field 0 is the text, field 2 the date and field 3 UserBO; field 1 is not read.
        // Each message is saved as received (R), unread, with TypeRappel false and placode set to
        // the current aidant code.
        public void dogetmessage(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            string resumessage = servi.getmessage2(mastruct, idphone, codeaidantencours);

            string[] tabmesg = resumessage.Split('\r');
            int nbmessac = 0;
            foreach (string ligne in tabmesg)
            {
                string[] Allinfos = ligne.Split('\t');
                if (Allinfos[0].TrimEnd() != "")
                {
                    TELMsg msgint = new TELMsg();
                    msgint.TXTMessage = Allinfos[0].TrimEnd().Replace("\n", "");
                    msgint.Lu = false;
                    msgint.Sens = "R";
                    msgint.UserBO = Allinfos[3].TrimEnd();
                    msgint.Emis = true;
                    msgint.placode = codeaidantencours;
                    msgint.DateMSG = DateTime.Parse(Allinfos[2].TrimEnd());
                    msgint.tickDateMsg = msgint.DateMSG.Ticks;
                    msgint.TypeRappel = false;
                    bd.database.Insert(msgint);
                    nbmessac++;
                }
            }
            // The number of messages inserted in this run feeds the message notification row;
            // nothing is recorded when no message arrived.
            if (nbmessac != 0)
            {
                savenotifmessage(bd, nbmessac);
            }
            // In dorefresh this runs after dosendpointage, so it gets whatever GetPointagetosend
            // still returns at that point and sends it through sendpts, which takes no
            // coordinates. Success is again a return value of 1.
            System.Collections.Generic.IEnumerable<TELPointage> getpointage = bd.GetPointagetosend();
            if (getpointage.Count() != 0)
            {
                foreach (TELPointage mypointage in getpointage)
                {
                    if (servi.sendpts(mastruct, idphone, mypointage.Placode, mypointage.Plecode, mypointage.dateheure.ToString(), mypointage.type, mypointage.listeActes) == 1)
                    {
                        bd.updatepointage(mypointage.ID);
                    }
                }
            }
        }
        // Inserts a message SaveNotifications row holding nbmess when GetSaveNotification finds
        // none; otherwise it passes nbmess to updateNotif.
        public void savenotifmessage(ClassDataBD bd, int nbmess)
        {
            if (bd.GetSaveNotification("message") == null)
            {
                SaveNotifications notif = new SaveNotifications();
                notif.type = "message";
                notif.nbNotif = nbmess;
                bd.database.Insert(notif);
            }
            else
            {
                bd.updateNotif(nbmess, "message");
            }
        }
        // Returns 0 only when a config exists and RaZaFaire is false. A true flag returns 1, and
        // so does any exception inside the try, such as the NullReferenceException raised when
        // GetTelConfig yields null. GetTelConfig itself runs outside the try, so its own
        // exceptions reach the caller.
        public int TestIf_RaZ()
        {
            ClassDataBD laBD = new ClassDataBD();
            TelConfig config = laBD.GetTelConfig();
            try
            {
                if (config.RaZaFaire == true)
                {
                    return 1;
                }
                else { return 0; }
            }
            catch
            {
                return 1;
            }
        }



        public void ouvreintune()
        {
            try
            {
                // Launches the company portal app when the package manager has a launch intent for
                // it. When the app is not installed the intent is null and nothing happens. Only
                // Java exceptions are caught.
                Intent intent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage("com.microsoft.windowsintune.companyportal");

                if (intent != null)
                {
                    StartActivity(intent);
                }
            }
            catch (Java.Lang.Exception e)
            {
            }
        }
        // Runs one sync step chosen by typedemande, after the same setup as the other entry
        // points. An unknown key does nothing, Telws missing skips everything, and the return
        // value is 0 in every case. Exceptions not caught inside a step reach the caller.
        public int doselectrefresh(string typedemande)
        {
            ClassDataBD bd = new ClassDataBD();
            Telws ma_WS = bd.gettelws();
            string codeaidantencours;
            if (ma_WS != null)
            {

                Service1 servi = new Service1();

                servi.Url = ma_WS.WebService;
                TelephonyManager phoneManager = (TelephonyManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.TelephonyService);
                // Reading DeviceId needs the READ_PHONE_STATE permission, and ToString throws if
                // DeviceId comes back null.
                string idphone = phoneManager.DeviceId.ToString();
                string mastruct = ma_WS.codestruct.TrimEnd();
                TelConfig getletelconfig = bd.GetTelConfig();
                codeaidantencours = "";
                // The aidant code is CodeAidant when it is not blank, otherwise TempCodeAidant
                // when that is not blank, otherwise empty. For example, CodeAidant of two spaces
                // and TempCodeAidant 07 gives 07. The chosen value is used untrimmed.
                if (getletelconfig != null)
                {
                    if (getletelconfig.CodeAidant.TrimEnd() == "")
                    {
                        if (getletelconfig.TempCodeAidant.TrimEnd() != "")
                        {
                            codeaidantencours = getletelconfig.TempCodeAidant;
                        }
                    }
                    else
                    {
                        codeaidantencours = getletelconfig.CodeAidant;
                    }
                }
                switch (typedemande)
                {

                    case "FRESH":
                        doconf(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    case "GETMESS":

                        // When this aidant has no messages, a welcome message is inserted before
                        // fetching. Its date is today at midnight, because the short date string
                        // that is parsed back has no time part.
                        if (bd.comptemess(codeaidantencours) == 0)
                        {
                            bd.insertMsg(codeaidantencours, DateTime.Parse(DateTime.Now.ToShortDateString()), "R", "Bienvenue", false, true, "LorraLio", true);
                        }
                        dogetmessage(bd, servi, mastruct, idphone, codeaidantencours);

                        break;
                    case "SENDMESS":
                        domessagesend(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    case "SYNCLIENT":

                        doclient(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    case "SYNCONTACT":

                        docontact(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    // Clears planning on both sides, then downloads planning, tasks and access
                    // rows. Tasks come after planning because dogetplantache looks up the planning
                    // rows.
                    case "CLEARPLAN":
                        doclear(bd, servi, mastruct, idphone, codeaidantencours);
                        dogetplan(bd, servi, mastruct, idphone, codeaidantencours);
                        dogetplantache(bd, servi, mastruct, idphone, codeaidantencours);
                        docgetplanmission(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    case "SYNCPLAN":
                        // Same as CLEARPLAN but without the clear, so existing planning rows stay
                        // and the server's A and S lines are applied on top of them.
                        dogetplan(bd, servi, mastruct, idphone, codeaidantencours);
                        dogetplantache(bd, servi, mastruct, idphone, codeaidantencours);
                        docgetplanmission(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    case "SYNCSALARIE":
                        dosala(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    case "SYNCACTES":
                        doactes(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    case "SENPOINTAGE":
                        dosendpointage(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    case "SYNCMOTIFS":
                        docgetmotif(bd, servi, mastruct, idphone, codeaidantencours);
                        break;
                    case "SYNCACCES":
                        docgetplanmission(bd, servi, mastruct, idphone, codeaidantencours);
                        break;


                }
            }
            return 0;
        }
        // First-time setup. Resolves the aidant code the same way doselectrefresh does, then runs
        // doconffirst, which wipes local data before fetching the config. Exceptions from
        // doconffirst are swallowed; those from the setup before it, such as reading DeviceId, are
        // not.
        public void dofirstconf()
        {
            ClassDataBD bd = new ClassDataBD();
            Telws ma_WS = bd.gettelws();
            if (ma_WS != null)
            {
                Service1 servi = new Service1();

                servi.Url = ma_WS.WebService;
                TelephonyManager phoneManager = (TelephonyManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.TelephonyService);
                string idphone = phoneManager.DeviceId.ToString();
                string mastruct = ma_WS.codestruct.TrimEnd();
                TelConfig getletelconfig = bd.GetTelConfig();
                string codeaidantencours = "";
                if (getletelconfig != null)
                {
                    if (getletelconfig.CodeAidant.TrimEnd() == "")
                    {
                        if (getletelconfig.TempCodeAidant.TrimEnd() != "")
                        {
                            codeaidantencours = getletelconfig.TempCodeAidant;
                        }
                    }
                    else
                    {
                        codeaidantencours = getletelconfig.CodeAidant;
                    }
                }

                try
                {
                    doconffirst(bd, servi, mastruct, idphone, codeaidantencours);
                }
                catch (System.Exception e)
                { }

            }
        }


        public void playnotifsound()
        {
        }
        // Full sync. Refreshes the config, optionally reports the position, then runs every data
        // step in a fixed order. Reference data (aidants, clients, acts, contacts) comes first,
        // then outgoing messages and pointages, then planning before its tasks, then motifs and
        // incoming messages. All the steps share one try, so the first uncaught exception skips
        // the rest. If no config exists after doconf, only the config step runs.
        public async void dorefresh()
        {
            ClassDataBD bd = new ClassDataBD();
            Telws ma_WS = bd.gettelws();
            if (ma_WS != null)
            {
                Service1 servi = new Service1();

                servi.Url = ma_WS.WebService;
                TelephonyManager phoneManager = (TelephonyManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.TelephonyService);
                string idphone = phoneManager.DeviceId.ToString();
                string mastruct = ma_WS.codestruct.TrimEnd();
                TelConfig getletelconfig = bd.GetTelConfig();
                string codeaidantencours = "";
                if (getletelconfig != null)
                {
                    if (getletelconfig.CodeAidant.TrimEnd() == "")
                    {
                        if (getletelconfig.TempCodeAidant.TrimEnd() != "")
                        {
                            codeaidantencours = getletelconfig.TempCodeAidant;
                        }
                    }
                    else
                    {
                        codeaidantencours = getletelconfig.CodeAidant;
                    }
                }
                doconf(bd, servi, mastruct, idphone, codeaidantencours);

                // Read again because doconf may have replaced the row; the refreshed
                // LocalisationGPS and TempCodeAidant drive everything that follows.
                TelConfig maconfig = bd.GetTelConfig();
                if (maconfig != null)
                {
                    // A position is sent only when LocalisationGPS is exactly 2. The fix waits at
                    // most 7000 ms for an accuracy of 50. On timeout or any other failure, 999/999
                    // is sent in place of coordinates, so the server still gets a record with the
                    // current time, unless the server itself cannot be reached.
                    if (maconfig.LocalisationGPS == 2)
                    {
                        try
                        {
                            var locator = CrossGeolocator.Current;
                            locator.DesiredAccuracy = 50;
                            var position = await locator.GetPositionAsync(timeoutMilliseconds: 7000);
                            servi.infotel(mastruct, idphone, codeaidantencours, DateTime.Now.ToString(), position.Latitude, position.Longitude);

                        }
                        catch
                        {
                            try
                            {
                                servi.infotel(mastruct, idphone, codeaidantencours, DateTime.Now.ToString(), 999, 999);
                            }
                            catch
                            {
                            }
                        }
                    }
                    try
                    {

                        if (bd.comptemess(codeaidantencours) == 0)
                        {
                            bd.insertMsg(codeaidantencours, DateTime.Parse(DateTime.Now.ToShortDateString()), "R", "Bienvenue", false, true, "LorraLio", true);
                        }
                        // From here on, the code used is TempCodeAidant from the refreshed config,
                        // whatever CodeAidant holds. The welcome-message check just above still
                        // used the code resolved before doconf.
                        codeaidantencours = maconfig.TempCodeAidant;
                        dosala(bd, servi, mastruct, idphone, codeaidantencours);
                        doclient(bd, servi, mastruct, idphone, codeaidantencours);
                        doactes(bd, servi, mastruct, idphone, codeaidantencours);
                        docontact(bd, servi, mastruct, idphone, codeaidantencours);
                        domessagesend(bd, servi, mastruct, idphone, codeaidantencours);
                        dosendpointage(bd, servi, mastruct, idphone, codeaidantencours);
                        dogetplan(bd, servi, mastruct, idphone, codeaidantencours);
                        dogetplantache(bd, servi, mastruct, idphone, codeaidantencours);
                        docgetmotif(bd, servi, mastruct, idphone, codeaidantencours);
                        dogetmessage(bd, servi, mastruct, idphone, codeaidantencours);
                    }
                    catch (System.Exception e)
                    { }
                }
            }
        }

        // Only refreshes the config row through doconf, using the aidant code resolved from the
        // current config; the body is identical to dorefreshsansaidant.
        public void dorefreshPREMIEREAVECAIDANT()
        {
            ClassDataBD bd = new ClassDataBD();
            Telws ma_WS = bd.gettelws();
            if (ma_WS != null)
            {
                Service1 servi = new Service1();
                servi.Url = ma_WS.WebService;
                TelephonyManager phoneManager = (TelephonyManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.TelephonyService);
                string idphone = phoneManager.DeviceId.ToString();
                string mastruct = ma_WS.codestruct.TrimEnd();
                TelConfig getletelconfig = bd.GetTelConfig();
                string codeaidantencours = "";
                if (getletelconfig != null)
                {
                    if (getletelconfig.CodeAidant.TrimEnd() == "")
                    {
                        if (getletelconfig.TempCodeAidant.TrimEnd() != "")
                        {
                            codeaidantencours = getletelconfig.TempCodeAidant;
                        }
                    }
                    else
                    {
                        codeaidantencours = getletelconfig.CodeAidant;
                    }
                }
                doconf(bd, servi, mastruct, idphone, codeaidantencours);
            }
        }

        // Identical to dorefreshPREMIEREAVECAIDANT: resolves the aidant code and runs doconf on
        // its own.
        public void dorefreshsansaidant()
        {
            ClassDataBD bd = new ClassDataBD();
            Telws ma_WS = bd.gettelws();
            if (ma_WS != null)
            {
                Service1 servi = new Service1();
                servi.Url = ma_WS.WebService;
                TelephonyManager phoneManager = (TelephonyManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.TelephonyService);
                string idphone = phoneManager.DeviceId.ToString();
                string mastruct = ma_WS.codestruct.TrimEnd();
                TelConfig getletelconfig = bd.GetTelConfig();
                string codeaidantencours = "";
                if (getletelconfig != null)
                {
                    if (getletelconfig.CodeAidant.TrimEnd() == "")
                    {
                        if (getletelconfig.TempCodeAidant.TrimEnd() != "")
                        {
                            codeaidantencours = getletelconfig.TempCodeAidant;
                        }
                    }
                    else
                    {
                        codeaidantencours = getletelconfig.CodeAidant;
                    }
                }
                doconf(bd, servi, mastruct, idphone, codeaidantencours);
            }
        }

        // Parses and inserts the config the same way doconf does, but first calls delall locally
        // and nettspec on the server, both before the config is fetched. It keeps no snapshot, so
        // a failure after delall or delconf leaves the tables empty, and the exception is
        // swallowed here.
        public void doconffirst(ClassDataBD bd, Service1 servi, string mastruct, string idphone, string codeaidantencours)
        {
            try
            {
                bd.delall();
                servi.nettspec(mastruct, idphone);
                string retourconfaidant = servi.getconfigsalarie(mastruct, idphone, codeaidantencours);
                // An empty reply leaves the local data wiped with no config inserted.
                if (retourconfaidant.Trim() != "")
                {
                    string[] tabretour = retourconfaidant.Split('\t');

                    string mypapurl = "";
                    if (tabretour[14] != null)
                    {
                        if (tabretour[14].Replace("\n", "").TrimEnd() != "")
                        {
                            mypapurl = tabretour[14].Replace("\n", "").TrimEnd();
                        }
                    }
                    bd.updatetelws(mypapurl);
                    if (codeaidantencours != "")
                    {


                        // As in doconf, all four branches delete and insert the same values, with
                        // codeaidantencours in the position of field 14.
                        if (codeaidantencours.TrimEnd() != tabretour[0].TrimEnd())
                        {
                            if (tabretour[0].TrimEnd() == "")
                            {
                                bd.delconf();
                                bd.insertTelConfig(tabretour[0], bd.rtbool(tabretour[1]), tabretour[2],
                                                    bd.rtbool(tabretour[3]), bd.rtbool(tabretour[4]),
                                                    int.Parse(tabretour[5]), bd.rtbool(tabretour[6]),
                                                    int.Parse(tabretour[7]), bd.rtbool(tabretour[8]),
                                                    int.Parse(tabretour[9]), int.Parse(tabretour[10]),
                                                    bd.rtbool(tabretour[11]), bd.rtbool(tabretour[12]),
                                                    bd.rtbool(tabretour[13]), codeaidantencours,
                                        int.Parse(tabretour[15]), int.Parse(tabretour[16]), bd.rtbool(tabretour[17]),
                                        int.Parse(tabretour[18]), bd.rtbool(tabretour[19]), bd.rtbool(tabretour[20]));
                            }
                            else
                            {
                                bd.delconf();
                                bd.insertTelConfig(tabretour[0], bd.rtbool(tabretour[1]), tabretour[2],
                                                    bd.rtbool(tabretour[3]), bd.rtbool(tabretour[4]),
                                                    int.Parse(tabretour[5]), bd.rtbool(tabretour[6]),
                                                    int.Parse(tabretour[7]), bd.rtbool(tabretour[8]),
                                                    int.Parse(tabretour[9]), int.Parse(tabretour[10]),
                                                    bd.rtbool(tabretour[11]), bd.rtbool(tabretour[12]),
                                                    bd.rtbool(tabretour[13]), codeaidantencours,
                                        int.Parse(tabretour[15]), int.Parse(tabretour[16]), bd.rtbool(tabretour[17]),
                                        int.Parse(tabretour[18]), bd.rtbool(tabretour[19]), bd.rtbool(tabretour[20]));
                            }
                        }
                        else
                        {
                            bd.delconf();
                            bd.insertTelConfig(tabretour[0], bd.rtbool(tabretour[1]), tabretour[2],
                                                bd.rtbool(tabretour[3]), bd.rtbool(tabretour[4]),
                                                int.Parse(tabretour[5]), bd.rtbool(tabretour[6]),
                                                int.Parse(tabretour[7]), bd.rtbool(tabretour[8]),
                                                int.Parse(tabretour[9]), int.Parse(tabretour[10]),
                                                bd.rtbool(tabretour[11]), bd.rtbool(tabretour[12]),
                                                bd.rtbool(tabretour[13]), codeaidantencours,
                                int.Parse(tabretour[15]), int.Parse(tabretour[16]), bd.rtbool(tabretour[17]),
                                int.Parse(tabretour[18]), bd.rtbool(tabretour[19]), bd.rtbool(tabretour[20]));
                        }
                    }
                    else
                    {
                        bd.delconf();
                        bd.insertTelConfig(tabretour[0], bd.rtbool(tabretour[1]), tabretour[2],
                                            bd.rtbool(tabretour[3]), bd.rtbool(tabretour[4]),
                                            int.Parse(tabretour[5]), bd.rtbool(tabretour[6]),
                                            int.Parse(tabretour[7]), bd.rtbool(tabretour[8]),
                                            int.Parse(tabretour[9]), int.Parse(tabretour[10]),
                                            bd.rtbool(tabretour[11]), bd.rtbool(tabretour[12]),
                                            bd.rtbool(tabretour[13]), codeaidantencours,
                                int.Parse(tabretour[15]), int.Parse(tabretour[16]), bd.rtbool(tabretour[17]),
                                int.Parse(tabretour[18]), bd.rtbool(tabretour[19]), bd.rtbool(tabretour[20]));

                    }
                }
            }
            catch (System.Exception e)
            { }
        }

        //toggles mobile data on or off
        public static void SetMobileDataEnabled(Context paramContext, bool on)
        {
            try
            {
                // Reads ConnectivityManager's private mService field by reflection, then calls
                // setMobileDataEnabled(boolean) on that object. The field and the method are
                // looked up by name on the runtime classes. If they do not exist or access is
                // refused, a Java exception is thrown and only printed, so the caller gets no sign
                // of failure.
                ConnectivityManager conman = (ConnectivityManager)paramContext.GetSystemService(Context.ConnectivityService);
                Class conmanClass = Class.ForName(conman.Class.Name);
                Field connectivityManagerField = conmanClass.GetDeclaredField("mService");
                connectivityManagerField.Accessible = true;
                Java.Lang.Object connectivityManager = connectivityManagerField.Get(conman);
                Class connectivityManagerClass = Class.ForName(connectivityManager.Class.Name);
                Method setMobileDataEnabledMethod = connectivityManagerClass.GetDeclaredMethod("setMobileDataEnabled", Java.Lang.Boolean.Type);
                setMobileDataEnabledMethod.Accessible = true;
                setMobileDataEnabledMethod.Invoke(connectivityManager, on);

            }
            catch (NoSuchMethodException ex)
            {
                ex.PrintStackTrace();
            }

            catch (Java.Lang.Exception ex)
            {
                ex.PrintStackTrace();
            }

        }

        //returns true if mobile data is enabled
        public static bool GetMobileDataEnabled(Context paramContext)
        {
            try
            {
                // Follows the same reflection path to call getMobileDataEnabled(). Any Java
                // exception returns false, which is the same answer as mobile data being off.
                ConnectivityManager conman = (ConnectivityManager)paramContext.GetSystemService(Context.ConnectivityService);
                Class conmanClass = Class.ForName(conman.Class.Name);
                Field connectivityManagerField = conmanClass.GetDeclaredField("mService");
                connectivityManagerField.Accessible = true;
                Java.Lang.Object connectivityManager = connectivityManagerField.Get(conman);
                Class connectivityManagerClass = Class.ForName(connectivityManager.Class.Name);
                Method getMobileDataEnabledMethod = connectivityManagerClass.GetDeclaredMethod("getMobileDataEnabled");
                getMobileDataEnabledMethod.Accessible = true;
                bool retValue = (bool)getMobileDataEnabledMethod.Invoke(connectivityManager);
                return retValue;
            }
            catch (Java.Lang.Exception ex)
            {
                ex.PrintStackTrace();
                return false;
            }
        }



        public void ShowToast(string toastString)
        {
            XMethods methods = new XMethods();
            methods.ShowToast(toastString);
        }



        // Shows a toast, then does the refresh on a new Java thread. On that thread the service
        // calls dorefresh, and only then leaves the foreground and asks to stop itself.
        // dorefresh is async void, so the call returns at its first await (the position wait when
        // GPS reporting is on), and its exceptions do not reach the catch here. The five-second
        // sleep only holds the thread after the call has returned.
        public void DoWork()
        {
            ShowToast("Service OK");
            new Java.Lang.Thread(() =>
            {
                try
                {
                    dorefresh();
                }
                catch (System.Exception e)
                {
                }
                // Passing true also removes the foreground notification.
                StopForeground(true);

                StopSelf();
                Java.Lang.Thread.Sleep(5000);
                return;
            }
            ).Start();
        }
        public override IBinder OnBind(Intent intent)
        {
            // Each bind creates a new DemoServiceBinder around this service and stores it in
            // binder, replacing the previous one.
            binder = new DemoServiceBinder(this);
            return binder;
        }


        public string GetText()
        {
            return "some text from the service";

        }
    }
}
