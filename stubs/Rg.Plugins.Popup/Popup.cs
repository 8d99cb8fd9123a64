// Stand-in for the Rg.Plugins.Popup package: popup pages that stack over the current page.
// The phone (stubs/Android) shows the top of PopupStack over the page beneath.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // On Android this hooks the popups to the activity; here the phone draws them itself.
        public static void Init(object context)
        {
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        IReadOnlyList<PopupPage> IPopupNavigation.PopupStack => stack;

        Task IPopupNavigation.PushAsync(PopupPage page, bool animate)
        {
            page.Parent = Application.Current;
            stack.Add(page);
            return Task.CompletedTask;
        }

        Task IPopupNavigation.PopAsync(bool animate)
        {
            if (stack.Count > 0)
            {
                var page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                page.SendDisappearing();
                page.Parent = null;
            }
            return Task.CompletedTask;
        }

        // The package's older static API.
        public static IReadOnlyList<PopupPage> PopupStack => Instance.PopupStack;

        public static Task PushAsync(PopupPage page, bool animate = true) => Instance.PushAsync(page, animate);

        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);
    }
}
