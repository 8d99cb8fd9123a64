/*
 * Holds four string properties; the one-argument constructor sets only Msg and leaves the others
 * null.
 */
using System;

namespace RemoteBusinessManager
{
    public class AccessControl
    {
        public AccessControl() { }

        public AccessControl(string msg)
        {
            this.Msg = msg;
        }

        public string Msg { get; set; }
        public string Date { get; set; }
        public string Discription { get; set; }
        public string Name { get; set; }
    }
}
