/*
 * Daily trading figures for income, profit and date, plus a fixed left margin for display. The
 * income and profit values are stored raw and formatted only when read.
 */
using System;
using Xamarin.Forms;

namespace RemoteBusinessManager
{
    public class Profit
    {

        private const string currencyFormat = "0.###";
        public Profit() { }
        public Profit(string msg)
        {
            this.Msg = msg;
        }

        private string income, profit, date, align, msg;

        public Profit(string income, string profit, string date)
        {
            this.Trading_Income = income;
            this.Trading_Profit = profit;
            this.Trading_Date = date;
        }

        /// <summary>
        /// Reads with three decimals, so "100" gives "100.000". A null value gives "0.000", and
        /// text that is not a number throws FormatException.
        /// </summary>
        public string Trading_Income
        {
            get
            {
                return String.Format("{0:0.000}", Convert.ToDouble(income));
            }
            set
            {
                income = value;
            }
        }
        public string Trading_Profit
        {
            get
            {
                return String.Format("{0:0.000}", Convert.ToDouble(profit));
            }
            set
            {
                profit = value;
            }
        }


        /// <summary>
        /// A fixed left indent of 35 with zero top, right and bottom.
        /// </summary>
        private Thickness GetAlignment()
        {
            return new Thickness(35,0,0,0);
        }

        public string Trading_Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
            }
        }
        /// <summary>
        /// Read-only, and it builds a new Thickness on each read.
        /// </summary>
        public Thickness Align { get { return GetAlignment(); } }
        public string Msg { get {
                return msg;
            } set {
                msg = value;
            } }
    }
}
