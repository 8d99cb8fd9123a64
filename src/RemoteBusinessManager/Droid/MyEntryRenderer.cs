/*
 * Custom Android renderer for MyEntry that centres the text inside the native edit box.
 */
using System.Net.Mime;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using RemoteBusinessManager;
using Xamarin.Forms.Platform.Android;

[assembly:ExportRenderer(typeof(MyEntry),typeof(RemoteBusinessManager.Droid.MyEntryRenderer))]
namespace RemoteBusinessManager.Droid
{
    public class MyEntryRenderer : EntryRenderer
    {
        public MyEntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Control is the native widget that the base call creates, and the check skips setup
            // when there is none.
            if(Control != null)
            {
                // Center covers both axes, so the text sits in the middle horizontally and
                // vertically.
                Control.Gravity = GravityFlags.Center;
            }
        }
    }
}
