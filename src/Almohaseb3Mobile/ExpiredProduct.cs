/*
 * Holds a product's name and date as two plain strings; the date is stored as given, never parsed
 * or checked.
 */
namespace Almohaseb3Mobile
{
    public class ExpiredProduct
    {


        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string date;

        public string Date
        {
            get { return date; }
            set { date = value; }
        }

    }


}
