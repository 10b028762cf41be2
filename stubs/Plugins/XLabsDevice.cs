// Stand-in for XLabs.Platform.Device: the phone's id (setting ANDROID_DEVICE_ID) and battery level (setting BATTERY_LEVEL).
using System.Globalization;

namespace XLabs.Platform.Device
{
    public interface IDevice
    {
        string Id { get; }
    }

    public class AndroidDevice : IDevice
    {
        private static readonly AndroidDevice current = new AndroidDevice();

        private AndroidDevice() { }

        public static IDevice CurrentDevice => current;

        /// <summary>The phone's id; the emulator's "000000000000000" when ANDROID_DEVICE_ID is unset.</summary>
        public string Id => Stubs.Host.Setting("ANDROID_DEVICE_ID") ?? "000000000000000";
    }

    public class Battery
    {
        public Battery() { }

        /// <summary>Charge in percent; 100 when BATTERY_LEVEL is unset.</summary>
        public int Level
        {
            get
            {
                string value = Stubs.Host.Setting("BATTERY_LEVEL");
                return value == null ? 100 : int.Parse(value.Trim(), CultureInfo.InvariantCulture);
            }
        }
    }
}
