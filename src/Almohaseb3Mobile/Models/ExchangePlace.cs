/*
 * Holds an exchange place's number, name and default marker, all as text.
 */
namespace Almohaseb3Mobile.Models
{
    public class ExchangePlace
    {
        public string exchangeNo { get; set; }    
        public string exchangeName { get; set; }
        public string exchangeDefault { get; set; }    
    }
}
