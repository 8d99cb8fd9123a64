// The phone's screen and touches. A Session runs inside the app's own load context (Handset.cs
// makes it): it launches the MainLauncher activity on the stand-in Android, waits until the app
// is idle, prints the screen as text and carries out the commands of shared/phone.md on the
// main thread, as touches on the real controls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using Android.App;
using Android.Gms.Vision;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using Switch = Xamarin.Forms.Switch;

namespace Phone
{
    public class Session : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        const int QuietMs = 300, BoundMs = 10000;

        readonly List<IDisposable> listeners = new List<IDisposable>();
        readonly HashSet<Cell> appeared = new HashSet<Cell>();
        readonly List<string> crashes = new List<string>();
        int requests; // HTTP requests in flight

        public Session()
        {
            listeners.Add(DiagnosticListener.AllListeners.Subscribe(this));
            Looper.PrepareMainLooper();
            ActivityStack.Launch();
        }

        static Looper Main => Looper.MainLooper;

        // Runs one command line; gives the screen after it, or one line starting with "! " when
        // the command was refused (nothing changed then).
        public string Do(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string refusal = null;
            try
            {
                if (verb == "scan")
                {
                    refusal = Scan(rest);
                }
                else if (verb != "wait" && verb != "")
                {
                    refusal = Main.Invoke(() => Touch(verb, rest));
                }
            }
            catch (Exception e)
            {
                Crash(e);
            }
            return refusal != null ? "! " + refusal : Screen();
        }

        // The screen as it is now, without waiting.
        public string Frame() => Main.Invoke(Render);

        public string Screen()
        {
            WaitIdle();
            return Frame();
        }

        public void Stop()
        {
            Main.Quit();
            listeners.ForEach(l => l.Dispose());
        }

        // Idle: no main-thread work, no loading dialog (unless an alert waits over it) and no HTTP
        // request, for a quiet spell.
        void WaitIdle()
        {
            var bound = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (bound.ElapsedMilliseconds < BoundMs)
            {
                bool loading = UserDialogs.LoadingTitle != null && Headless.Dialogs.Count == 0; // an alert waits for the user
                if (Main.Pending > 0 || loading || Volatile.Read(ref requests) > 0)
                {
                    quiet.Restart();
                }
                else if (quiet.ElapsedMilliseconds >= QuietMs)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }

        // The camera sees a barcode: an open camera activity's CameraSource, or an open
        // ZXingScannerPage. Either reports it off the main thread, as a camera does.
        string Scan(string code)
        {
            if (code == "")
            {
                return "scan needs a code";
            }
            var scanner = Main.Invoke(() => Headless.VisiblePages().LastOrDefault() as ZXingScannerPage);
            if (scanner != null)
            {
                scanner.Scan(code);
                return null;
            }
            return CameraSource.Show(code) ? null : "no camera is open";
        }

        string Touch(string verb, string rest)
        {
            var activity = ActivityStack.Current;
            if (activity == null)
            {
                return "the app is closed";
            }
            var dialog = Headless.Dialogs.LastOrDefault();
            if (verb == "back")
            {
                if (dialog != null)
                {
                    dialog.Cancel();
                }
                else
                {
                    activity.OnBackPressed();
                }
                return null;
            }
            if (verb == "answer")
            {
                return dialog == null ? "no alert is open" : dialog.Answer(rest) ? null : "the alert has no choice " + rest;
            }
            if (dialog != null)
            {
                return "an alert is open: answer it or go back";
            }
            var items = Items();
            switch (verb)
            {
                case "tap":
                    return Find(items, rest, i => Tappable(i.Element) && i.Cell == null, true, (item, arg) => Tap(item.Element));
                case "type":
                    return Find(items, rest, i => i.Element is InputView, false, (item, arg) => Set(item.Element, () => ((InputView)item.Element).Text = arg));
                case "enter":
                    return Find(items, rest, i => i.Element is Entry || i.Element is SearchBar, false, (item, arg) => Enter(item.Element));
                case "pick":
                    return Find(items, rest, i => i.Element is Picker, false, (item, arg) => Pick((Picker)item.Element, arg));
                case "toggle":
                    return Find(items, rest, i => i.Element is Switch || i.Element is CheckBox, false, (item, arg) => Set(item.Element, () => Toggle(item.Element)));
                case "date":
                    return Find(items, rest, i => i.Element is DatePicker, false, (item, arg) => SetDate((DatePicker)item.Element, arg));
                case "row":
                    return Row(items, rest);
                default:
                    return "unknown command " + verb;
            }
        }

        // NAME is the longest run of leading words that names a control of the kind; the words
        // after it are the argument. For tap, a number after the name picks among same-named ones.
        static string Find(List<Item> items, string rest, Func<Item, bool> kind, bool numbered, Func<Item, string, string> act)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int k = words.Length; k >= 1; k--)
            {
                var name = string.Join(" ", words.Take(k));
                var arg = string.Join(" ", words.Skip(k));
                var matches = items.Where(i => kind(i) && i.Names.Contains(name, StringComparer.OrdinalIgnoreCase)).ToList();
                if (matches.Count == 0)
                {
                    continue;
                }
                if (!numbered || arg == "")
                {
                    return act(matches[0], arg);
                }
                if (int.TryParse(arg, out int n) && n >= 1 && n <= matches.Count)
                {
                    return act(matches[n - 1], "");
                }
            }
            return "nothing named " + rest + " on the screen";
        }

        static bool Tappable(Element e) =>
            e is Button || e is ImageButton || e is ToolbarItem || e is Page
            || (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());

        static string Tap(Element e)
        {
            if (e is VisualElement v && !v.IsEnabled || e is MenuItem m && !m.IsEnabled)
            {
                return "it is disabled";
            }
            switch (e)
            {
                case Button b:
                    ((IButtonController)b).SendClicked();
                    break;
                case ImageButton ib:
                    ib.SendClicked();
                    break;
                case ToolbarItem t:
                    ((IMenuItemController)t).Activate();
                    break;
                case Page tab:
                    ((TabbedPage)tab.Parent).CurrentPage = tab;
                    break;
                case View view:
                    foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        g.SendTapped(view);
                    }
                    break;
            }
            return null;
        }

        static string Set(Element e, Action set)
        {
            if (!((VisualElement)e).IsEnabled)
            {
                return "it is disabled";
            }
            set();
            return null;
        }

        static string Enter(Element e)
        {
            if (e is SearchBar s)
            {
                ((ISearchBarController)s).OnSearchButtonPressed();
            }
            else
            {
                ((IEntryController)e).SendCompleted();
            }
            return null;
        }

        static void Toggle(Element e)
        {
            if (e is Switch s)
            {
                s.IsToggled = !s.IsToggled;
            }
            else
            {
                ((CheckBox)e).IsChecked = !((CheckBox)e).IsChecked;
            }
        }

        static string Pick(Picker p, string arg)
        {
            int index = int.TryParse(arg, out int n) ? n - 1 : p.Items.IndexOf(arg);
            if (index < 0 || index >= p.Items.Count)
            {
                return "the picker has no item " + arg;
            }
            return Set(p, () => p.SelectedIndex = index);
        }

        static string SetDate(DatePicker d, string arg)
        {
            if (!DateTime.TryParseExact(arg, "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return "the date must be yyyy-M-d";
            }
            return Set(d, () => d.Date = date);
        }

        static string Row(List<Item> items, string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !int.TryParse(words[words.Length - 1], out int n))
            {
                return "row needs a number";
            }
            var name = string.Join(" ", words.Take(words.Length - 1));
            var rows = items.Where(i => i.Cell != null && i.Number > 0).ToList();
            var list = name == "" ? rows.FirstOrDefault()?.Element : rows.FirstOrDefault(i => i.Names.Contains(name, StringComparer.OrdinalIgnoreCase))?.Element;
            var row = rows.FirstOrDefault(i => i.Element == list && i.Number == n);
            if (row == null)
            {
                return "no row " + rest + " on the screen";
            }
            var lv = (ListView)row.Element;
            if (row.Group >= 0)
            {
                lv.NotifyRowTapped(row.Group, row.Index, row.Cell);
            }
            else
            {
                lv.NotifyRowTapped(row.Index, row.Cell);
            }
            return null;
        }

        // What is on the screen, top to bottom: the toolbar, the tabs, then the top page's
        // controls (the popup's, when one is open).
        List<Item> Items()
        {
            var items = new List<Item>();
            var pages = Headless.VisiblePages();
            var popup = pages.LastOrDefault() as PopupPage;
            var content = pages.LastOrDefault(p => !(p is PopupPage || p is NavigationPage || p is TabbedPage));
            var tabbed = pages.OfType<TabbedPage>().LastOrDefault();
            if (popup == null)
            {
                foreach (var page in new Page[] { tabbed, content }.Where(p => p != null))
                {
                    foreach (var t in page.ToolbarItems)
                    {
                        var icon = (t.IconImageSource as FileImageSource)?.File;
                        items.Add(new Item(t, "[Toolbar " + (Text(t.Text) ?? t.StyleId ?? icon) + "]", t.StyleId, t.Text, icon));
                    }
                }
                if (tabbed != null)
                {
                    items.Add(new Item(tabbed, "tabs: " + string.Join(" ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? "[*" + c.Title + "*]" : "[" + c.Title + "]"))));
                    items.AddRange(tabbed.Children.Select(c => new Item(c, null, c.Title, c.StyleId)));
                }
            }
            var root = (Page)popup ?? content;
            if (root != null)
            {
                Walk(root, items, null);
            }
            return items;
        }

        // Adds the element's line and names; inside a ListView row, its text goes into the row.
        void Walk(Element e, List<Item> items, List<string> row)
        {
            if (e is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string id = e.StyleId, line = null;
            string[] names = null;
            switch (e)
            {
                case BadgeView badge:
                    line = "(badge: " + badge.Text + ")";
                    break;
                case Label label:
                    line = Text(label.FormattedText?.ToString() ?? label.Text);
                    names = new[] { id, line };
                    if (line == null)
                    {
                        return;
                    }
                    break;
                case Button b:
                    var image = (b.ImageSource as FileImageSource)?.File;
                    line = "[Button " + (Text(b.Text) ?? id ?? image) + "]";
                    names = new[] { id, b.Text, image };
                    break;
                case ImageButton ib:
                    var source = (ib.Source as FileImageSource)?.File;
                    line = "[ImageButton " + (id ?? source) + "]";
                    names = new[] { id, source };
                    break;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as SearchBar)?.Placeholder ?? (input as Editor)?.Placeholder;
                    var shown = Text(input.Text) == null ? "(" + placeholder + ")" : (input as Entry)?.IsPassword == true ? new string('•', input.Text.Length) : input.Text;
                    line = "[" + (input is SearchBar ? "SearchBar" : input is Entry ? "Entry" : "Editor") + " " + (id ?? placeholder) + ": " + shown + "]";
                    names = new[] { id, placeholder };
                    break;
                case Picker p:
                    line = "[Picker " + (id ?? p.Title) + ": " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "(none)") + " / " + p.Items.Count + " items]";
                    names = new[] { id, p.Title };
                    break;
                case Switch s:
                    line = "[Switch " + id + ": " + (s.IsToggled ? "on" : "off") + "]";
                    break;
                case CheckBox c:
                    line = "[CheckBox " + id + ": " + (c.IsChecked ? "on" : "off") + "]";
                    break;
                case DatePicker d:
                    line = "[Date " + id + ": " + d.Date.ToString("yyyy-M-d", CultureInfo.InvariantCulture) + "]";
                    break;
                case ListView lv:
                    Rows(lv, items);
                    return;
            }
            if (line != null)
            {
                if (e is VisualElement v && !v.IsEnabled && line.EndsWith("]"))
                {
                    line = line.Substring(0, line.Length - 1) + " (disabled)]";
                }
                row?.Add(line);
                items.Add(new Item(e, row == null ? line : null, names ?? new[] { id }));
            }
            if (line == null || e is BadgeView)
            {
                foreach (var child in ((IElementController)e).LogicalChildren)
                {
                    Walk(child, items, row);
                }
            }
        }

        // Every row is shown, numbered from 1 under its group header; a row shown for the first
        // time raises ItemAppearing, as when it scrolls into view.
        void Rows(ListView lv, List<Item> items)
        {
            var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            int number = 0;
            if (!lv.IsGroupingEnabled)
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    AddRow(lv, cells[i], -1, i, ++number, items);
                }
                return;
            }
            for (int g = 0; g < cells.Count; g++)
            {
                var group = cells.GetGroup(g);
                var header = new List<string>();
                WalkCell(group.HeaderContent, new List<Item>(), header);
                if (header.Count > 0)
                {
                    items.Add(new Item(lv, "-- " + string.Join(" | ", header) + " --"));
                }
                for (int i = 0; i < group.Count; i++)
                {
                    AddRow(lv, group[i], g, i, ++number, items);
                }
            }
        }

        void AddRow(ListView lv, Cell cell, int group, int index, int number, List<Item> items)
        {
            var parts = new List<string>();
            var inner = new List<Item>();
            WalkCell(cell, inner, parts);
            items.Add(new Item(lv, number + ". " + string.Join(" | ", parts), lv.StyleId) { Cell = cell, Group = group, Index = index, Number = number });
            items.AddRange(inner);
            if (appeared.Add(cell))
            {
                try
                {
                    lv.SendCellAppearing(cell);
                }
                catch (Exception e)
                {
                    Crash(e);
                }
            }
        }

        void WalkCell(Cell cell, List<Item> items, List<string> parts)
        {
            switch (cell)
            {
                case ViewCell vc when vc.View != null:
                    Walk(vc.View, items, parts);
                    break;
                case TextCell tc:
                    parts.AddRange(new[] { Text(tc.Text), Text(tc.Detail) }.Where(t => t != null));
                    break;
            }
        }

        string Render()
        {
            var screen = new StringBuilder();
            while (Main.Errors.TryDequeue(out var error))
            {
                Crash(error);
            }
            crashes.ForEach(c => screen.AppendLine(c));
            crashes.Clear();
            var activity = ActivityStack.Current;
            if (activity == null)
            {
                return screen.AppendLine("== home screen: the app is closed ==").ToString();
            }
            if (!(activity is FormsAppCompatActivity))
            {
                return screen.AppendLine("== " + activity.GetType().Name + " ==").AppendLine("(the camera is on: scan CODE shows it a barcode)").ToString();
            }
            var pages = Headless.VisiblePages();
            var titled = pages.LastOrDefault(p => p is TabbedPage) ?? pages.LastOrDefault(p => !(p is PopupPage || p is NavigationPage));
            screen.AppendLine(titled == null ? "== (no page) ==" : Text(titled.Title) == null ? "== " + titled.GetType().Name + " ==" : "== " + titled.Title + " (" + titled.GetType().Name + ") ==");
            if (pages.LastOrDefault() is PopupPage popup)
            {
                screen.AppendLine("-- popup " + popup.GetType().Name + (Text(popup.Title) == null ? "" : ": " + popup.Title) + " --");
            }
            foreach (var d in Headless.Dialogs)
            {
                screen.AppendLine((d.IsActionSheet ? "choose: " : "alert: ") + d.Title + (Text(d.Message) == null ? "" : ": " + d.Message.Replace("\n", " / ")) + " " + string.Join(" ", d.Choices.Select(c => "[" + c + "]")));
            }
            if (UserDialogs.LoadingTitle != null)
            {
                screen.AppendLine("loading: " + UserDialogs.LoadingTitle);
            }
            if (UserDialogs.LastToast != null)
            {
                screen.AppendLine("toast: " + UserDialogs.LastToast);
            }
            if (Sms.LastMessage != null)
            {
                screen.AppendLine("sms to " + string.Join(", ", Sms.LastMessage.Recipients) + ": " + Sms.LastMessage.Body);
            }
            if (Xamarin.Forms.OpenWhatsApp.Chat.LastNumber != null)
            {
                screen.AppendLine("whatsapp to " + Xamarin.Forms.OpenWhatsApp.Chat.LastNumber + ": " + Xamarin.Forms.OpenWhatsApp.Chat.LastMessage);
            }
            var clip = Clipboard.GetTextAsync().Result;
            if (clip != null)
            {
                screen.AppendLine("clipboard: " + clip);
            }
            if (MediaPlayer.PlayCount > 0)
            {
                screen.AppendLine("sound: " + MediaPlayer.LastPlayed + " (played " + MediaPlayer.PlayCount + ")"
                    + (MediaPlayer.Held + AssetFileDescriptor.Open > 0 ? ", not released: " + MediaPlayer.Held + " players, " + AssetFileDescriptor.Open + " asset files" : ""));
            }
            foreach (var item in Items().Where(i => i.Line != null))
            {
                screen.AppendLine(item.Line);
            }
            return screen.ToString();
        }

        void Crash(Exception e)
        {
            while ((e is AggregateException || e is System.Reflection.TargetInvocationException) && e.InnerException != null)
            {
                e = e.InnerException;
            }
            var at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            crashes.Add("crash: " + e.GetType().Name + ": " + e.Message + (at == null ? "" : " (" + at + ")"));
        }

        static string Text(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Replace("\n", " ").Trim();

        // HTTP requests in flight, counted from HttpClient's diagnostic events.
        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                lock (listeners)
                {
                    listeners.Add(listener.Subscribe(this));
                }
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref requests);
            }
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref requests);
            }
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }

        class Item
        {
            public Item(Element element, string line, params string[] names)
            {
                Element = element;
                Line = line;
                // An image's file name also names it without its extension.
                Names = names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim())
                    .SelectMany(n => n.EndsWith(".png") ? new[] { n, n.Substring(0, n.Length - 4) } : new[] { n }).ToList();
            }

            public Element Element { get; }
            public string Line { get; }
            public List<string> Names { get; }
            public Cell Cell { get; set; }
            public int Group { get; set; } = -1;
            public int Index { get; set; }
            public int Number { get; set; }
        }
    }
}
