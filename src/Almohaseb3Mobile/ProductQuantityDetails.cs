/*
 * Holds a product's quantity, container and cost as unparsed strings, each property reading and
 * writing its own private field.
 */
namespace Almohaseb3Mobile
{
    public class ProductQuantityDetails
    {
        public ProductQuantityDetails(){ 
             
       }
       public string CurrentQuantity { get => currentQuantity; set=> currentQuantity = value; }
        public string Container { get => container; set => container = value; }

        public string CurrentCost { get => currentCost; set => currentCost = value; }

        /// <summary>
        /// All three stay null until set, since the constructor assigns nothing.
        /// </summary>
        private string currentQuantity, container, currentCost;
    }

}
