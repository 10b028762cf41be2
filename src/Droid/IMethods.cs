/*
 * Contract for platform helpers that display a text string and vibrate for a given number of
 * milliseconds.
 */
namespace DorneVel.Droid
{
    public interface IMethods
    {
        void ShowToast(string toastString);

        void Vibration(int milliseconds);
    }
}
