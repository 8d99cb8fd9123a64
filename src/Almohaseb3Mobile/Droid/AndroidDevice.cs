/*
 * Registers AndroidDevice with the Forms DependencyService through the assembly attribute, so
 * shared code that asks for IDevice gets this class, which reads the secure setting through the
 * app context's content resolver.
 */
using Android.App;
using Android.Provider;
using Almohaseb3Mobile.Droid;
using RemoteBusinessManager;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidDevice))]
namespace Almohaseb3Mobile.Droid
{
    // The device's id for invoices: Android's ANDROID_ID.
    public class AndroidDevice : IDevice
    {
        public string GetIdentifier()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
