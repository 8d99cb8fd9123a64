// Stand-in for the rest of Xamarin.Forms.Platform.Android: the headless Forms platform that
// Forms.Init installs (shared/headless-forms.md). It gives Forms its platform services on the
// Looper's main thread, loads the app's assemblies so that their [assembly: Dependency]
// registrations are found, acts as the renderer for page appearing (the visible chain of the
// activity in front), and holds the open alerts and action sheets for the phone to answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Headless
    {
        static readonly object subscriber = new object(); // MessagingCenter holds subscribers weakly
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static List<Page> shown = new List<Page>();
        static bool installed;

        // Open alerts and action sheets, oldest first.
        public static IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (dialogs)
                {
                    return dialogs.ToList();
                }
            }
        }

        internal static void Install()
        {
            if (installed)
            {
                return;
            }
            installed = true;
            Looper.PrepareMainLooper();
            Device.PlatformServices = new PlatformServices(AppFolder.LoadReferencing("Xamarin.Forms.Core"));
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => Open(new Dialog(page, args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => Open(new Dialog(page, args)));
            Looper.MainLooper.AfterWork += SyncPages;
        }

        // The pages on the screen: the main page, each container's current page, then the top
        // popup. Empty when the Forms activity is not in front.
        public static List<Page> VisiblePages()
        {
            var pages = new List<Page>();
            var activity = ActivityStack.Current as FormsAppCompatActivity;
            for (var page = activity?.FormsApplication?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                pages.Add(page);
            }
            var popups = PopupNavigation.Instance.PopupStack;
            if (pages.Count > 0 && popups.Count > 0)
            {
                pages.Add(popups[popups.Count - 1]);
            }
            return pages;
        }

        static void SyncPages()
        {
            var pages = VisiblePages();
            foreach (var page in shown.Where(p => !pages.Contains(p)).Reverse())
            {
                page.SendDisappearing();
            }
            shown = pages;
            foreach (var page in pages)
            {
                EnablePlatform(page);
                page.SendAppearing();
            }
        }

        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                if (visual is ScrollView scroll)
                {
                    // As the renderer does, a requested scroll ends at once, so ScrollToAsync completes.
                    scroll.ScrollToRequested += (s, e) => ((IScrollViewController)scroll).SendScrollFinished();
                }
                visual.IsPlatformEnabled = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                EnablePlatform(child);
            }
        }

        static void Open(Dialog dialog)
        {
            lock (dialogs)
            {
                dialogs.Add(dialog);
            }
        }

        internal static void Close(Dialog dialog)
        {
            lock (dialogs)
            {
                dialogs.Remove(dialog);
            }
        }

        class PlatformServices : IPlatformServices
        {
            readonly Assembly[] assemblies;
            readonly HashSet<Timer> timers = new HashSet<Timer>();

            public PlatformServices(Assembly[] assemblies)
            {
                this.assemblies = assemblies;
            }

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// In this stub the theme is always Light; on Android, Forms follows the device's dark
            /// or light setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => assemblies;

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            // Android's sizes in dp.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
                }
            }

            /// <summary>
            /// In this stub nothing is stored: no file or folder exists, and each opened file is a
            /// new empty memory stream. On Android this is the app's own isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => new EmptyStore();

            /// <summary>
            /// In this stub the uri is ignored; on Android, Forms starts a view intent that opens
            /// it.
            /// </summary>
            public void OpenUriAction(Uri uri)
            {
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (!callback())
                    {
                        lock (timers)
                        {
                            timers.Remove(timer);
                        }
                        timer.Dispose();
                    }
                }), null, interval, interval);
                lock (timers)
                {
                    timers.Add(timer);
                }
            }

            public void QuitApplication()
            {
            }

            /// <summary>
            /// In this stub every native view measures 0 by 0; on Android the renderer measures the
            /// real native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }

        class LooperTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(-1)), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class PhoneDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// In this stub the screen is fixed at 1080 by 1920 pixels with a scale of 3 (360 by
            /// 640 dp); on Android these values come from the device's display.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// In this stub Application.Properties are kept in memory only and are lost when the
        /// program ends; on Android, Forms writes them to a file in the app's storage.
        /// </summary>
        class Deserializer : IDeserializer
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();

            public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(properties);

            public Task SerializePropertiesAsync(IDictionary<string, object> values)
            {
                properties = new Dictionary<string, object>(values);
                return Task.CompletedTask;
            }
        }

        class EmptyStore : IIsolatedStorageFile
        {
            public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(false);
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.MinValue);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new MemoryStream());
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new MemoryStream());
        }
    }

    // An open alert or action sheet.
    public sealed class Dialog
    {
        readonly AlertArguments alert;
        readonly ActionSheetArguments sheet;

        internal Dialog(Page page, AlertArguments alert)
        {
            this.alert = alert;
            Title = alert.Title;
            Message = alert.Message;
            Choices = new[] { alert.Accept, alert.Cancel }.Where(c => c != null).ToList();
        }

        internal Dialog(Page page, ActionSheetArguments sheet)
        {
            this.sheet = sheet;
            Title = sheet.Title;
            Choices = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Cancel }).Where(c => c != null).ToList();
        }

        public bool IsActionSheet => sheet != null;
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Choices { get; }

        // Picks a choice; false when the dialog has no such choice.
        public bool Answer(string choice)
        {
            if (!Choices.Contains(choice))
            {
                return false;
            }
            Headless.Close(this);
            if (alert != null)
            {
                alert.SetResult(choice == alert.Accept);
            }
            else
            {
                sheet.SetResult(choice);
            }
            return true;
        }

        // The back button, or a touch outside.
        public void Cancel()
        {
            Headless.Close(this);
            if (alert != null)
            {
                alert.SetResult(false);
            }
            else
            {
                sheet.SetResult(null);
            }
        }
    }
}
