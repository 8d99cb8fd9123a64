using System;
using Xamarin.Forms;

namespace Almohaseb3Mobile
{
    public class ExtendedLabel : Label
    {
        public string Name { get; set; }

        private event EventHandler click;
        
        public event EventHandler Clicked
        {
            add
            {
                lock (this)
                {
                    click += value;
                    // Each added handler brings its own recognizer, and each recognizer raises
                    // every handler in click.
                    var tapped = new TapGestureRecognizer();
                    tapped.Tapped += (s,e) => click?.Invoke(s, e);
                    GestureRecognizers.Add(tapped);
                }
            }
            remove
            {
                lock (this)
                {
                    click -= value;
                    // Removes every recognizer, so handlers still subscribed then fire only
                    // through DoClick.
                    GestureRecognizers.Clear();
                }
            }
        }

        public void DoClick()
        {
            click?.Invoke(this, null); // fake an event, triggering our EventHandler
        }
    }
}
