// Stands in for the phone's screen and hands: starts the launcher activity as Android does, then
// runs one command a line (tap, type, date, item, answer, scan, photo, offline/online, back,
// screen, quit), lets the app's work finish, and prints the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DLToolkit.Forms.Controls;
using Headless;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Launcher
{
    /// <summary>A view as the screen shows it: its name, whether it or a parent is hidden or
    /// disabled, and the list item (Owner, Item) it belongs to.</summary>
    public sealed class Shown
    {
        public Element Element;
        public string Name;
        public bool Hidden, Disabled;
        public int Level;              // how many list items it sits in
        public Element Owner;          // the list, flow list or carousel of its item
        public int Item = -1;
    }

    public sealed class Session
    {
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(100);
        public TimeSpan Cap { get; set; } = TimeSpan.FromSeconds(10);
        readonly MainThread main;

        public Session() { main = MainThread.Instance ?? MainThread.Start(); }

        /// <summary>Creates the app's [Activity(MainLauncher = true)] and calls OnCreate, as Android does.</summary>
        public void Start(string appAssembly = "norvinex")
        {
            var type = Assembly.Load(appAssembly).GetTypes()
                .FirstOrDefault(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no activity with MainLauncher = true in " + appAssembly);
            var onCreate = type.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(Android.OS.Bundle) }, null);
            main.Run(() => onCreate.Invoke(Activator.CreateInstance(type), new object[] { null }));
            main.Settle(Quiet, Cap);
            PrintScreen();
        }

        /// <summary>Runs commands from input until quit or its end.</summary>
        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
                if (!Execute(line)) break;
        }

        /// <summary>Runs one command line, lets the app settle and prints the screen; false on quit.</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return true;
            if (line == "quit") return false;
            Phone.Line("> " + line);
            while (main.RunOne(TimeSpan.Zero)) { }
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            main.Run(() => Do(verb, rest));
            main.Settle(Quiet, Cap);
            PrintScreen();
            return true;
        }

        static void Say(string text) => Phone.Line(text);

        void Do(string verb, string rest)
        {
            switch (verb)
            {
                case "screen": break;
                case "tap": Tap(rest); break;
                case "type": TypeText(rest); break;
                case "date": SetDate(rest); break;
                case "item": TapItem(rest); break;
                case "answer":
                    if (rest != "yes" && rest != "no") Say("[unknown] answer yes or no");
                    else if (!Phone.Answer(rest == "yes")) Say("[cannot] no alert is open");
                    break;
                case "scan":
                    if (!Phone.Scan(rest)) Say("[cannot] no scanner is analyzing");
                    break;
                case "photo":
                    var file = Path.GetFullPath(rest.Length == 0 ? "." : rest);
                    if (File.Exists(file)) Phone.NextPhoto = file; else Say("[unknown] no such file: " + rest);
                    break;
                case "offline": Phone.SetOnline(false); break;
                case "online": Phone.SetOnline(true); break;
                case "back":
                    if (!(Application.Current?.MainPage?.SendBackButtonPressed() ?? false))
                        Say("[back] nothing to go back to: Android would close the app");
                    break;
                default: Say("[unknown] command: " + verb); break;
            }
        }

        // ---- finding views ----

        /// <summary>Every view of the page on top, with list, flow list and carousel items realised.</summary>
        public IEnumerable<Shown> Views()
        {
            var page = Screen.Top;
            if (page == null) return Enumerable.Empty<Shown>();
            var names = new Dictionary<Element, string>();
            for (var t = page.GetType(); t != null && t != typeof(Page); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(page) is Element e && !names.ContainsKey(e)) names[e] = f.Name;
            return Walk(page, false, false, 0, null, -1, names).Skip(1);
        }

        IEnumerable<Shown> Walk(Element e, bool hidden, bool disabled, int level, Element owner, int item, Dictionary<Element, string> names)
        {
            if (e is VisualElement ve) { hidden |= !ve.IsVisible; disabled |= !ve.IsEnabled; }
            string name = !string.IsNullOrEmpty(e.StyleId) ? e.StyleId : names.TryGetValue(e, out var n) ? n : "-";
            yield return new Shown { Element = e, Name = name, Hidden = hidden, Disabled = disabled, Level = level, Owner = owner, Item = item };
            IEnumerable<(Element, int)> children;
            Element childOwner = owner;
            int childLevel = level;
            switch (e)
            {
                case FlowListView flow:
                    children = Cells(flow).SelectMany(c => ((c as ViewCell)?.View as Layout<View>)?.Children ?? Enumerable.Empty<View>())
                        .Select((v, i) => ((Element)v, i));
                    childOwner = flow; childLevel++;
                    break;
                case ListView list:
                    children = Cells(list).Select((c, i) => (c is ViewCell vc ? (Element)vc.View : c, i));
                    childOwner = list; childLevel++;
                    break;
                case CarouselView carousel:
                    var card = Card(carousel);
                    children = card == null ? Enumerable.Empty<(Element, int)>() : new[] { ((Element)card, carousel.Position) };
                    childOwner = carousel; childLevel++;
                    break;
                default:
                    children = ((IElementController)e).LogicalChildren.Select(c => (c, item));
                    break;
            }
            foreach (var (child, index) in children.ToList())
                if (child != null)
                    foreach (var s in Walk(child, hidden, disabled, childLevel, childOwner, index, names))
                        yield return s;
        }

        static List<Cell> Cells(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var cells = new List<Cell>();
            for (int i = 0; i < items.Count; i++) cells.Add(items[i]);
            return cells;
        }

        readonly Dictionary<CarouselView, (object item, View view)> cards = new Dictionary<CarouselView, (object, View)>();

        View Card(CarouselView carousel)
        {
            var items = carousel.ItemsSource?.Cast<object>().ToList();
            if (items == null || carousel.Position < 0 || carousel.Position >= items.Count) return null;
            var item = items[carousel.Position];
            if (cards.TryGetValue(carousel, out var known) && Equals(known.item, item)) return known.view;
            var template = carousel.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, carousel) : carousel.ItemTemplate;
            var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            cards[carousel] = (item, view);
            return view;
        }

        Shown Find(string key, Func<Element, bool> kind)
        {
            var views = Views().Where(s => kind(s.Element)).ToList();
            var found = views.Where(s => s.Name == key).ToList();
            if (found.Count == 0) found = views.Where(s => Text(s.Element) == key || Placeholder(s.Element) == key).ToList();
            var shown = found.FirstOrDefault(s => !s.Hidden) ?? found.FirstOrDefault();
            if (shown == null) Say("[unknown] nothing named or showing \"" + key + "\"");
            else if (shown.Hidden) { Say("[cannot] " + key + " is hidden"); return null; }
            else if (shown.Disabled) { Say("[cannot] " + key + " is disabled"); return null; }
            return shown;
        }

        // ---- commands ----

        void Tap(string key)
        {
            var s = Find(key, e => e is View && Text(e) != null || e is View v && v.GestureRecognizers.Count > 0 || e is TextCell);
            if (s == null) return;
            switch (s.Element)
            {
                // SendClicked raises Clicked and runs Command, but not the Pressed and Released
                // events that a real touch on a Button also raises.
                case Button b: b.SendClicked(); return;
                case ImageButton ib: ib.SendClicked(); return;
                case CheckBox c: c.IsChecked = !c.IsChecked; return;
                case Switch sw: sw.IsToggled = !sw.IsToggled; return;
            }
            for (var e = s.Element; e != null && !(e is Page) && !(e is ListView); e = e.Parent)
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    // SendTapped fires without counting taps, so a recognizer with
                    // NumberOfTapsRequired above one fires on a single tap here, unlike on a
                    // device.
                    tap.SendTapped(v);
                    return;
                }
            if (s.Owner is ListView list && !(list is FlowListView)) TapRow(list, s.Item);
            else Say("[cannot] " + key + " does not take taps");
        }

        void TypeText(string rest)
        {
            int space = rest.IndexOf(' ');
            string key = space < 0 ? rest : rest.Substring(0, space), text = space < 0 ? "" : rest.Substring(space + 1);
            var s = Find(key, e => e is InputView);
            switch (s?.Element)
            {
                // The text is set in one step, so TextChanged fires once with the whole text
                // rather than once per key as with a keyboard, and the search or Completed follows
                // at once.
                case SearchBar bar: bar.Text = text; bar.OnSearchButtonPressed(); break;
                case Entry entry: entry.Text = text; entry.SendCompleted(); break;
                case Editor editor: editor.Text = text; editor.SendCompleted(); break;
            }
        }

        void SetDate(string rest)
        {
            var parts = rest.Split(' ');
            if (parts.Length != 2 || !DateTime.TryParseExact(parts[1], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                Say("[unknown] date NAME yyyy-MM-dd");
                return;
            }
            if (Find(parts[0], e => e is DatePicker)?.Element is DatePicker picker) picker.Date = date;
        }

        void TapItem(string rest)
        {
            var parts = rest.Split(' ');
            if (parts.Length != 2 || !int.TryParse(parts[1], out int n)) { Say("[unknown] item NAME N"); return; }
            var s = Find(parts[0], e => e is ListView || e is CarouselView);
            if (s == null) return;
            int count = s.Element is FlowListView f ? f.FlowItemsSource?.Count ?? 0
                : s.Element is ListView l ? Cells(l).Count
                : ((CarouselView)s.Element).ItemsSource?.Cast<object>().Count() ?? 0;
            if (n < 0 || n >= count) { Say("[unknown] " + parts[0] + " has no item " + n); return; }
            switch (s.Element)
            {
                case FlowListView flow:
                    var column = Views().First(v => v.Owner == flow && v.Item == n).Element as View;
                    column.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(column);
                    break;
                case ListView list: TapRow(list, n); break;
                case CarouselView carousel: carousel.Position = n; break;
            }
        }

        static void TapRow(ListView list, int index)
        {
            var cell = Cells(list)[index];
            list.NotifyRowTapped(index, cell);
        }

        // ---- the screen ----

        static string Text(Element e)
        {
            switch (e)
            {
                case Label l: return l.Text ?? l.FormattedText?.ToString();
                case Button b: return b.Text;
                case InputView i: return i.Text ?? "";
                case DatePicker d: return d.Date.ToString("yyyy-MM-dd");
                case TimePicker t: return t.Time.ToString(@"hh\:mm");
                case Picker p: return p.SelectedItem?.ToString() ?? "";
                case TextCell c: return c.Text;
                default: return null;
            }
        }

        static string Placeholder(Element e) => (e as InputView)?.Placeholder;

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                default: return "(photo)";
            }
        }

        static string Kind(Element e)
        {
            var t = e.GetType();
            while (t.Assembly != typeof(View).Assembly && t.Assembly != typeof(FlowListView).Assembly) t = t.BaseType;
            return t.Name;
        }

        static string Quote(string s) => "\"" + s + "\"";

        static string Describe(Shown s)
        {
            var e = s.Element;
            string what;
            switch (e)
            {
                case FlowListView flow: what = Count(flow.FlowItemsSource?.Count ?? 0); break;
                case ListView list: what = Count(Cells(list).Count); break;
                case CarouselView c: what = "card " + c.Position + " of " + (c.ItemsSource?.Cast<object>().Count() ?? 0); break;
                case Image img: what = Source(img.Source); break;
                case ImageButton ib: what = Source(ib.Source); break;
                case CheckBox c: what = c.IsChecked ? "checked" : "unchecked"; break;
                case Switch sw: what = sw.IsToggled ? "on" : "off"; break;
                case InputView i:
                    what = Quote(i.Text ?? "") + (string.IsNullOrEmpty(i.Text) && !string.IsNullOrEmpty(i.Placeholder) ? " placeholder " + Quote(i.Placeholder) : "");
                    break;
                case TextCell c: what = Quote(c.Text) + (string.IsNullOrEmpty(c.Detail) ? "" : " " + Quote(c.Detail)); break;
                default:
                    var text = Text(e);
                    if (text == null) return null;
                    what = Quote(text);
                    break;
            }
            return s.Name + " " + Kind(e) + " " + what + (s.Hidden ? " hidden" : "") + (s.Disabled ? " disabled" : "");
        }

        static string Count(int n) => n + (n == 1 ? " item" : " items");

        /// <summary>Prints the page on top, its title, an open alert and each view that shows text or takes input.</summary>
        public void PrintScreen()
        {
            var page = Screen.Top;
            Say("[screen] " + (page == null ? "(none)" : page.GetType().Name + " " + Quote(page.Title ?? "")));
            if (Phone.OpenAlert is var alert && alert != null) Say("  (alert) " + Phone.DescribeAlert(alert));
            var lastItem = new Dictionary<int, (Element, int)>();
            foreach (var s in Views())
            {
                string line;
                try { line = Describe(s); }
                catch (Exception e) { line = s.Name + " " + Kind(s.Element) + " [error] " + e.Message; }
                if (line == null) continue;
                string indent = new string(' ', 2 + 4 * s.Level);
                if (s.Level > 0 && (!lastItem.TryGetValue(s.Level, out var last) || last != (s.Owner, s.Item)))
                {
                    lastItem[s.Level] = (s.Owner, s.Item);
                    Say(new string(' ', 4 * s.Level) + "[" + s.Item + "]");
                }
                Say(indent + line);
            }
            Say("[end]");
        }
    }
}
