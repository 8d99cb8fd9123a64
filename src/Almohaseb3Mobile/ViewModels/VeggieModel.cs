/*
 * Holds one entry's name, comment, image text and IsReallyAVeggie flag.
 */
namespace Almohaseb3Mobile.ViewModels
{
    public class VeggieModel
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public bool IsReallyAVeggie { get; set; }
        public string Image { get; set; }
    }
}
