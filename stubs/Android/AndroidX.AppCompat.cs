// Stand-in for Xamarin.AndroidX.AppCompat: AppCompatActivity, an Activity with nothing added here.
namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
