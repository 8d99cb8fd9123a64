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
                    // The first handler brings the one recognizer, which raises every handler in
                    // click.
                    if (click?.GetInvocationList().Length == 1)
                    {
                        var tapped = new TapGestureRecognizer();
                        tapped.Tapped += (s,e) => click?.Invoke(s, e);
                        GestureRecognizers.Add(tapped);
                    }
                }
            }
            remove
            {
                lock (this)
                {
                    click -= value;
                    // The recognizer goes with the last handler.
                    if (click == null)
                    {
                        GestureRecognizers.Clear();
                    }
                }
            }
        }

        public void DoClick()
        {
            click?.Invoke(this, null); // fake an event, triggering our EventHandler
        }
    }
}
