// Stand-in for Plugin.Vibrate: the phone's vibrator, which prints "[vibrate] <ms> ms".
using Plugin.Vibrate.Abstractions;

namespace Plugin.Vibrate.Abstractions
{
    public interface IVibrate
    {
        void Vibration(int milliseconds);
    }
}

namespace Plugin.Vibrate
{
    public static class CrossVibrate
    {
        private static readonly IVibrate current = new PrintingVibrator();

        public static IVibrate Current => current;

        private sealed class PrintingVibrator : IVibrate
        {
            public void Vibration(int milliseconds)
            {
                // Prints a line instead of running the phone's vibrator as the real plugin does.
                Stubs.Host.Print("[vibrate] " + milliseconds + " ms");
            }
        }
    }
}
