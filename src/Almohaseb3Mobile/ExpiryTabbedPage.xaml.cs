/*
 * Tabbed page that holds three expiry pages, each built from the same place's _IP value.
 */
using DordeLin;
using RemoteBusinessManager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpiryTabbedPage : TabbedPage
    {
        /// <summary>
        /// Adds no child pages, so the tabs come only from the XAML.
        /// </summary>
        public ExpiryTabbedPage()
        {
            InitializeComponent();
        }
        public ExpiryTabbedPage(ActivityPlace place)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Tabs appear in the order they are added.
            Children.Add(new ExpiredPage(place._IP));
            Children.Add(new Expired7Page(place._IP));
            Children.Add(new Expired30Page(place._IP));
        }
    }
}
