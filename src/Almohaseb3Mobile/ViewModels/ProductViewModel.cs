/*
 * Wraps a Product for display, giving its Name read-only and an Expanded flag that raises
 * PropertyChanged when it is changed.
 */
using RemoteBusinessManager;

namespace Almohaseb3Mobile.ViewModels
{
    public class ProductViewModel : BaseViewModel
    {
        readonly Product product;
        bool expanded;

        public ProductViewModel(Product product, bool expanded)
        {
            this.product = product;
            // Set on the field, so the starting state raises no PropertyChanged.
            this.expanded = expanded;
        }

        public string Name => product.Name;

        public bool Expanded
        {
            get => expanded;
            set => SetProperty(ref expanded, value);
        }
    }
}
