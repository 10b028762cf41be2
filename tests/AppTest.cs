using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DorneVel;
using DorneVel.Droid;
using Stubs;

namespace Tests
{
    /// <summary>
    /// Each test runs the app in a HOME of its own, with the office played by the folder HOME/office,
    /// through the text phone, and keeps the lines the device prints.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static readonly string[] Settings = { "GEOLOCATOR_POSITION", "NTP_SERVER", "BATTERY_LEVEL", "ANDROID_DEVICE_ID" };
        protected readonly string Home;
        protected readonly string Office;
        protected readonly List<string> Printed = new List<string>();
        protected TextPhone Phone;

        protected AppTest()
        {
            // No '0' in the name: the office's address must encode through cryptage, whose table has none.
            Home = Path.Combine(Path.GetTempPath(), "dornevel" + Guid.NewGuid().ToString("N").Substring(0, 10).Replace('0', 'z'));
            Office = Path.Combine(Home, "office");
            Directory.CreateDirectory(Office);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            foreach (var setting in Settings)
                Environment.SetEnvironmentVariable(setting, null);
            Host.Output = line => { lock (Printed) Printed.Add(line); };
        }

        /// <summary>Stores the office's address, a configuration for worker A12 (changed as the test says) and the worker DURAND Marie.</summary>
        protected void Store(Action<TelConfig> change = null)
        {
            var bd = new ClassDataBD();
            bd.insertws("S1", Office, "Ma structure");
            var config = new TelConfig { CodeAidant = "A12", TempCodeAidant = "A12", NFCouQR = "N", DelaiSynchro = 10, MessHisto = 30 };
            change?.Invoke(config);
            bd.database.Insert(config);
            bd.insertPlaidant("A12", "DURAND Marie", "", "A");
        }

        /// <summary>Starts MainActivity on the stand-in host and answers the first screen.</summary>
        protected string Start()
        {
            Phone = new TextPhone(new MainActivity()) { Settle = TimeSpan.FromMilliseconds(400) };
            return Phone.Screen();
        }

        protected string Do(string command) => Phone.Do(command);

        /// <summary>Taps until the screen holds the text (the app works in the background meanwhile).</summary>
        protected string Until(string text, string command = "screen")
        {
            var screen = Do(command);
            for (var i = 0; i < 30 && !screen.Contains(text); i++)
                screen = Do("screen");
            return screen;
        }

        /// <summary>Waits up to 5 s for what the app does in the background.</summary>
        protected static void Until(Func<bool> done)
        {
            for (var i = 0; i < 50 && !done(); i++)
                Thread.Sleep(100);
        }

        /// <summary>Writes the rows the office will answer for a method, each row's fields joined by tab.</summary>
        protected void OfficeRows(string method, params string[] rows) =>
            File.WriteAllText(Path.Combine(Office, method + ".txt"), string.Concat(rows.Select(r => r + "\r")));

        protected static string Row(params object[] fields) => string.Join("\t", fields);

        /// <summary>The lines a sending method of the office received.</summary>
        protected string[] OfficeReceived(string method)
        {
            var path = Path.Combine(Office, method + ".txt");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        protected string[] PrintedLines()
        {
            lock (Printed)
                return Printed.ToArray();
        }

        public void Dispose()
        {
            Host.Stop();
            Host.Output = Console.WriteLine;
        }
    }
}
