/*
 * Internal contract with one parameterless method that starts an Android activity and returns
 * nothing.
 */
namespace DorneVel.Droid
{
    interface INativePages
    {
        void StartActivityInAndroid();
    }
}
