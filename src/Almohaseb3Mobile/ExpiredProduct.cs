namespace Almohaseb3Mobile
{
    /// <summary>
    /// Name and Date are plain text with no parsing or validation, so any string, null included, is
    /// stored as given.
    /// </summary>
    public class ExpiredProduct
    {


        private string namee;

        public string Name
        {
            get { return namee; }
            set { namee = value; }
        }
        private string datee;

        public string Date
        {
            get { return datee; }
            set { datee = value; }
        }

    }


}
