/*
 * An observable list of VeggieModel items carrying a long and short name, as one group.
 */
using System.Collections.ObjectModel;

namespace Almohaseb3Mobile.ViewModels
{
    public class GroupedVeggieModel : ObservableCollection<VeggieModel>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }
    }
}
