/*
 * Binder that returns the Class1Myservice instance, so an in-process client can call the service
 * object directly.
 */
using Android.OS;

namespace DorneVel.Droid
{
    public class DemoServiceBinder : Binder
    {
        Class1Myservice service;

        public DemoServiceBinder(Class1Myservice service)
        {
            this.service = service;
        }

        public Class1Myservice GetDemoService()
        {
            return service;
        }
    }
}
