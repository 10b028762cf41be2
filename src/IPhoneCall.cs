/*
 * Contract with a single method that places a call to the phone number passed as a string.
 */
namespace DorneVel
{
    public interface IPhoneCall
    {
        void MakeQuickCall(string PhoneNumber);
    }
}
