/*
 * Payment movement with a paid total, a payment type, a date and a message.
 */
using System;

namespace RemoteBusinessManager
{
    public class Movement
    {

        private string msg,total,type,date;

        public Movement() { }

        public Movement(string msg)
        {
            this.Msg = msg;
        }

        public string Msg { get {
                return msg;
            } set {
                msg = value;
            } }
        public string TotalPaid { get {
                return total;
            } set {
                total = value;
            } }
        public string Type_Payment { get {
                return type;
            } set {
                type = value;
            } }
        /// <summary>
        /// Reading gives only the part before 'T', so a value shaped like yyyy-MM-ddTHH:mm:ss comes
        /// back as yyyy-MM-dd. A value with no 'T' is returned whole, and reading while date is
        /// null throws.
        /// </summary>
        public string Date_paid { get {
                return GetFormattedDate();
            } set {
                date = value;
            } }

        private string GetFormattedDate()
        {
            return date.Split('T')[0];
        }

    }
}
