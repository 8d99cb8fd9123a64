/*
 * Describes one unit of an item: its number, item number, type, quantity, old quantity,
 * Unit_Inverted and whether it is the default unit.
 */
namespace Almohaseb3Mobile.Models
{
    public class ProductUnit
    {
        public int Unit_No { get; set; }
        public int Item_No { get; set; }
        public string Unit_Type { get; set; }
        public float Unit_Quantity { get; set; }
        public float Unit_OldQuantity { get; set; }
        public float Unit_Inverted { get; set; }
        public bool Default_Unit { get; set; }
    }
}
