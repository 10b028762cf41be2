/*
 * Pairs a delegate taking a string with an NFC contract whose Raise method and NewTagScanned event
 * both carry a string, plus a parameterless WriteTag.
 */
namespace DorneVel
{
    public delegate void NewTagScannedEventHandler(string text);

    public interface INfcService
    {
        event NewTagScannedEventHandler NewTagScanned;
        void WriteTag();
        void Raise(string text);
    }
}
