using System;

namespace RemoteBusinessManager
{
    /// <summary>
    /// A business activity: its name, the shop server address (_IP) and the Firebase source (Url)
    /// that the address is looked up in by ID.
    /// </summary>
    public class ActivityPlace
    {
        public ActivityPlace() { }

        public ActivityPlace(string name, string ip, string url, int id)
        {
            this._Name = name;
            this._IP = ip;
            this.Url = url;
            this.ID = id;
        }

        public string _Name { get; set; }
        public string _IP { get; set; }
        public string Url { get; set; }
        public int ID { get; set; }
    }
}
