/*
 * Loads the compiled XAML page, then sets two labels to fixed two-line text.
 */
using Xamarin.Forms.Xaml;

namespace Almohaseb3Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPage
    {
        public MyPage()
        {
            // Must run before the label assignments, which need l1 and l2 already set.
            InitializeComponent();
            l1.Text = "Cart 00\nbox";
            l2.Text = "200\n11341";
        }
    }
}
