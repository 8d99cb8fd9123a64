/*
 * Shows the products in the static productsList as ProductViewModel entries in Items, each built
 * with false and then set expanded. LoadItemsCommand rebuilds Items from the whole list,
 * UpdateItems from a name filter, and RefreshItemsCommand toggles the entry tapped. productsList
 * is shared by every instance and read at call time, so it must be filled before a load or filter
 * shows anything.
 */
using RemoteBusinessManager;
using RemoteBusinessManager.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;

namespace Almohaseb3Mobile.ViewModels
{
    public class ProductsGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so all instances share one list; replacing it or adding to it shows up only at
        /// the next load or filter.
        /// </summary>
        public static List<Product> productsList = new List<Product>();        
        /// <summary>
        /// Last entry passed to RefreshItemsCommand, compared by reference to choose between
        /// toggling and expanding.
        /// </summary>
        ProductViewModel _oldProduct;       

        ObservableCollection<ProductViewModel> items;        
        public bool isExpanded;
        public ObservableCollection<ProductViewModel> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        public  Command LoadItemsCommand { get; set; }
        public Command<ProductViewModel> RefreshItemsCommand { get; set; }
        public ProductsGroupViewModel()
        {
            items = new ObservableCollection<ProductViewModel>();
            Items = new ObservableCollection<ProductViewModel>();  
            
            // ExecuteLoadItemsCommandAsync has no await, so it runs to completion before Execute
            // returns.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommandAsync());
            RefreshItemsCommand = new Command<ProductViewModel>(item => ExecuteRefreshItemsCommand(item));
        }

        /// <summary>
        /// Rebuilds Items from the products of productsList whose name holds keyword and expands
        /// every entry; an empty productsList leaves Items empty.
        /// </summary>
        public void UpdateItems(string keyword)
        {
            if (Items != null)
            {
                Items.Clear();
                // Example: keyword "asp" matches "Aspirin" and "GASP"; an empty keyword matches
                // every product. A null keyword or product name throws here.
                foreach (var product in productsList.Where(p => p.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase)))
                {
                    Items.Add(new ProductViewModel(product, false));
                }
                foreach (ProductViewModel i in Items)
                {
                    i.Expanded = true;
                }
            }
        }

        void ExecuteRefreshItemsCommand(ProductViewModel item)
        {
            // Tapping A expands it, tapping A again collapses it, then tapping B expands B and
            // leaves A expanded.
            if (_oldProduct == item)
                item.Expanded = !item.Expanded;
            else
            {
                item.Expanded = true;
            }
            _oldProduct = item;
        }
        async Task ExecuteLoadItemsCommandAsync()
        {
            try
            {
                // A load started while another is running returns at once.
                if (IsBusy)
                    return;

                IsBusy = true;
                Items.Clear();
                foreach (var product in productsList)
                {
                    items.Add(new ProductViewModel(product, false));
                }
                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        // The loop above only showed that there are products; the list is built
                        // once, here.
                        Items.Clear();
                        foreach (var product in productsList)
                        {
                            Items.Add(new ProductViewModel(product, false));
                        }
                        foreach (ProductViewModel i in Items)
                        {
                            i.Expanded = true;
                        }
                    }
                }             
            }
            catch (Exception)
            {
                // Any exception is swallowed; Items keeps whatever entries were added before it.
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Left empty: loading happens through LoadItemsCommand.
        /// </summary>
        protected override void OnLoadCommandExecute()
        {
        }      
        
    }
}
