/*
 * Holds one product movement line as text: names, unit type and quantity, account, packaging, item
 * quantity, charge and total, plus a message. The parameterless constructor leaves every field
 * null; the other sets only Msg.
 */
namespace Almohaseb3Mobile.Models
{
    public class ProductMovement
    {
        public string ScientificName { get; set; }
        public string UnitType { get; set; }
        public string UnitType_Name { get; set; }
        public string UnitQuantity { get; set; }
        public string AccountName { get; set; }
        public string FormPackagingName { get; set; }
        public string ItemQuantity { get; set; }
        public string ChargeValue { get; set; }
        public string TotalValue { get; set; }
        public string Msg { get; set; }
        public ProductMovement(){

        }
        public ProductMovement(string msg)
        {
            Msg = msg;
        }
    }
}
