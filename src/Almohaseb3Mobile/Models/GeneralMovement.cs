/*
 * Groups movements under a date and user name with a message; the only constructor takes the
 * message, so other fields start null.
 */
using System.Collections.Generic;

namespace Almohaseb3Mobile.Models
{
    public class GeneralMovement
    {
        public string Msg { get; set; }
        public GeneralMovement(string msg){
            Msg = msg;
        }

        public string Date { get; set; }
        public string Username { get; set; }
        public List<RemoteBusinessManager.Models.MovementModel> Movements { get; set; }
    }
}
