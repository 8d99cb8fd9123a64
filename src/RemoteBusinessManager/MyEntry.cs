/*
 * Entry subclass that exists so that MyEntryRenderer can style it on Android.
 */
using Xamarin.Forms;

namespace RemoteBusinessManager
{
    public class MyEntry : Entry
    {
         public MyEntry()
        {
        }
    }
}
