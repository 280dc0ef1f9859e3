// Stands in for an iOS phone and the Xamarin.Forms renderer, in text: starts the app, runs a command, acts
// as the renderer, waits until the app's work has settled and prints the page. Tests drive the app with it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MyResident;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    /// <summary>A mistake in a command (no such element, ...): printed; the app is untouched.</summary>
    public class PhoneError : Exception
    {
        public PhoneError(string message) : base(message) { }
    }

    public class Phone
    {
        static readonly Services services = new Services();
        static readonly PropsFile props = new PropsFile();
        static readonly Tee console = new Tee();
        static readonly FieldInfo continuation = typeof(Task).GetField("m_continuationObject", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        static Dictionary<FieldInfo, object> appStatics;
        static Phone current;
        static TextWriter installed;

        UiLoop loop = new UiLoop();
        List<Page> shown = new List<Page>();
        readonly HashSet<Cell> appeared = new HashSet<Cell>();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly List<Element> numbers = new List<Element>();
        int stuck;   // async handlers that outlived a Timeout (waiting for ever, as on a phone)

        /// <summary>The running app (Application.Current).</summary>
        public Application App { get; private set; }
        /// <summary>True after quit.</summary>
        public bool Closed { get; private set; }
        /// <summary>How long a command may keep the app busy before the phone prints anyway.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>The "[phone] open/share ..." lines since Start: what the app opened or shared.</summary>
        public List<string> Opened { get; } = new List<string>();
        /// <summary>The oldest open alert as "Title: Message", or null.</summary>
        public string Alert => alerts.Select(a => a.Title + ": " + a.Message).FirstOrDefault();
        /// <summary>The page the phone shows (the side menu's page while it is open).</summary>
        public Page Page => Chain(false).LastOrDefault();

        /// <summary>Starts the app as a phone does; again for a restart (the app's and the push plug-in's statics
        /// reset as in a new process, Properties read back from the file). The phone's proxy sends requests for
        /// other hosts (the app store's lookup) to storeUrl, by default the API. Returns what the phone prints.</summary>
        public string Start(string apiUrl, string propsFile, string storeUrl = null)
        {
            Setup();
            current = this;
            loop = new UiLoop { Crash = Crash };
            shown = new List<Page>();
            appeared.Clear(); alerts.Clear(); Opened.Clear(); Closed = false; App = null; stuck = 0;
            props.Path = Path.GetFullPath(propsFile);
            foreach (var f in appStatics) f.Key.SetValue(null, f.Value);
            InitData.URL = apiUrl.EndsWith("/") ? apiUrl : apiUrl + "/";
            WebRequest.DefaultWebProxy = HttpClient.DefaultProxy = new WebProxy(storeUrl ?? InitData.URL) { BypassProxyOnLocal = true };
            InitData.AppVersion = "1.0";
            InitData.DeviceName = Environment.MachineName;
            InitData.DeviceVersion = Environment.OSVersion.ToString();
            return Run(() => (App = new App()).SendStart());
        }

        /// <summary>An exception that reached the UI loop: the app crashes.</summary>
        void Crash(Exception e) => Console.WriteLine("[phone] app crashed: " + Describe(e));

        /// <summary>Runs one command line and returns what the phone prints after it.</summary>
        public string Do(string line)
        {
            line = (line ?? "").Trim();
            int sp = line.IndexOf(' ');
            string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant(), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            return Run(() => Command(cmd, rest));
        }

        void Command(string cmd, string rest)
        {
            if (Closed) throw new PhoneError("the app is closed");
            if (alerts.Count > 0 && cmd != "alert" && cmd != "quit" && cmd != "")
                throw new PhoneError("an alert is open: answer it with alert <button>");
            var (first, more) = Split(rest);
            switch (cmd)
            {
                case "": break;
                case "tap": Tap(rest); break;
                // Typing sets Text in one step, which raises TextChanged. A real keyboard would
                // also bring Focused, Unfocused and Completed on a phone, and none of these are
                // raised here.
                case "type": Enabled<InputView>(first).Text = more; break;
                case "pick":
                    var picker = Enabled<Picker>(first);
                    int index = picker.Items.ToList().FindIndex(i => Same(i, more));
                    if (index < 0 && !int.TryParse(more, out index) || index < 0 || index >= picker.Items.Count)
                        throw new PhoneError($"{first} has no item '{more}'; it has: {string.Join(", ", picker.Items)}");
                    picker.SelectedIndex = index;
                    break;
                case "date":
                    var dp = Enabled<DatePicker>(first);
                    if (!DateTime.TryParseExact(more, dp.Format, CultureInfo.InvariantCulture, 0, out var date)
                        && !DateTime.TryParse(more, CultureInfo.InvariantCulture, 0, out date))
                        throw new PhoneError($"not a date: '{more}'");
                    dp.Date = date.Date;
                    break;
                case "toggle":
                    var sw = Enabled<Switch>(first);
                    sw.IsToggled = more == "" ? !sw.IsToggled : Same(more, "on");
                    break;
                case "row": TapRow(rest); break;
                case "action":
                    var t = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    var list = t.Length == 3 && int.TryParse(t[1], out _) ? Try(t[0]) as ListView : null;
                    if (list != null) rest = rest.Substring(t[0].Length).Trim(); else list = OnlyList();
                    var (row, text) = Split(rest);
                    var cell = Row(list, row).c;
                    var item = cell.ContextActions.FirstOrDefault(m => Same(m.Text, text))
                        ?? throw new PhoneError($"row {row} has no action '{text}'");
                    ((IMenuItemController)item).Activate();
                    break;
                case "tool":
                    var tool = Chain(false).SelectMany(p => p.ToolbarItems).FirstOrDefault(i => Same(i.Text, rest))
                        ?? throw new PhoneError($"no toolbar item '{rest}'");
                    ((IMenuItemController)tool).Activate();
                    break;
                case "refresh":
                    var lv = rest == "" ? OnlyList() : Enabled<ListView>(rest);
                    if (!Refreshable(lv)) throw new PhoneError("this list has no pull to refresh");
                    ((IListViewController)lv).SendRefreshing();
                    break;
                case "tab":
                    var tabs = Chain(false).OfType<TabbedPage>().LastOrDefault() ?? throw new PhoneError("no tabs here");
                    tabs.CurrentPage = tabs.Children.FirstOrDefault(p => Same(p.Title, rest))
                        ?? (int.TryParse(rest, out var n) && n >= 0 && n < tabs.Children.Count ? tabs.Children[n] : throw new PhoneError($"no tab '{rest}'"));
                    break;
                case "menu":
                    var flyout = Chain(false).OfType<FlyoutPage>().LastOrDefault() ?? throw new PhoneError("no side menu here");
                    flyout.IsPresented = true;
                    if (rest != "") { Settle(); TapRow(rest); }
                    break;
                case "alert":
                    var alert = alerts.FirstOrDefault() ?? throw new PhoneError("no alert is open");
                    bool? result = Same(rest, alert.Accept) || rest == "" && alert.Accept != null && alert.Cancel == null ? true
                        : Same(rest, alert.Cancel) || rest == "" && alert.Accept == null ? false : (bool?)null;
                    if (result == null) throw new PhoneError($"the alert has no button '{rest}'");
                    alerts.Remove(alert);
                    alert.SetResult(result.Value);
                    break;
                case "back": Back(); break;
                case "quit":
                    var sleep = App.SendSleepAsync();
                    Settle();
                    Closed = true;
                    Console.WriteLine(sleep.IsCompleted ? "[phone] app closed" : "[phone] app closed before its properties were saved");
                    break;
                default:
                    throw new PhoneError("commands: tap, type, pick, date, toggle, row, action, tool, refresh, tab, menu, alert, back, quit");
            }
        }

        void Back()
        {
            var chain = Chain(false);
            var flyout = chain.OfType<FlyoutPage>().LastOrDefault();
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            if (flyout != null && flyout.IsPresented) flyout.IsPresented = false;
            // iOS: the navigation bar's back button pops the page (no OnBackButtonPressed, that is Android's).
            else if (nav != null && nav.Navigation.NavigationStack.Count > 1) nav.PopAsync();
            else throw new PhoneError("nothing to go back to");
        }

        // ---- running a command and settling ----

        string Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            if (Console.Out != installed)   // a test runner may have set its own console since
            {
                console.Inner = Console.Out;
                Console.SetOut(console);
                installed = Console.Out;
            }
            var output = console.Capture = new StringWriter();
            loop.Thread = console.Thread = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(loop);
            try
            {
                try { action(); }
                catch (PhoneError e) { Console.WriteLine("[phone] " + e.Message); }
                catch (Exception e) { loop.Crash(e); }
                if (App != null && !Closed)
                {
                    Settle();
                    Console.Write(Print());
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                console.Capture = null;
            }
            var screen = output.ToString();
            Opened.AddRange(screen.Split('\n').Select(l => l.TrimEnd('\r'))
                .Where(l => l.StartsWith("[phone] open ") || l.StartsWith("[phone] share ")));
            return screen;
        }

        /// <summary>Pumps and renders until nothing is queued and every async handler still running waits on an
        /// open alert (or Timeout passes).</summary>
        void Settle()
        {
            var end = DateTime.UtcNow + Timeout;
            while (true)
            {
                loop.Pump(0);
                try { Render(); } catch (Exception e) { loop.Crash(e); }
                if (loop.Pump(0)) continue;
                stuck = Math.Min(stuck, loop.Ops);
                int waiting = stuck + alerts.Count(a => continuation?.GetValue(a.Result.Task) != null || continuation == null);
                if (loop.Ops <= waiting)
                {
                    if (!loop.Pump(20)) return;
                }
                else if (DateTime.UtcNow > end)
                {
                    Console.WriteLine($"[phone] the app is still busy after {Timeout.TotalSeconds:0} s");
                    stuck += loop.Ops - waiting;   // not waited for again
                    return;
                }
                else loop.Pump(50);
            }
        }

        /// <summary>The renderer's part: pages on show are enabled and get Appearing, pages gone get
        /// Disappearing, cells of lists on show get Appearing once.</summary>
        void Render()
        {
            var now = Chain(true);
            foreach (var p in shown.Except(now).Reverse()) p.SendDisappearing();
            foreach (var p in now) platformEnabled.SetValue(p, true);
            foreach (var p in now.Except(shown)) p.SendAppearing();
            shown = now;
            var leaf = Page;
            if (leaf != null)
                Visit(leaf, false, (e, _) =>
                {
                    if (e is ListView lv)
                        foreach (var r in Rows(lv)) if (appeared.Add(r.c)) r.c.SendAppearing();
                });
        }

        /// <summary>The pages on show, root first: MainPage, then each container's current page; a side menu
        /// that is open is shown instead of (print) or besides (life) its detail.</summary>
        List<Page> Chain(bool life)
        {
            var chain = new List<Page>();
            for (var p = App?.MainPage; p != null;)
            {
                chain.Add(p);
                if (p is FlyoutPage f)
                {
                    if (life && f.IsPresented) chain.Add(f.Flyout);
                    p = f.IsPresented && !life ? f.Flyout : f.Detail;
                }
                else p = (p as IPageContainer<Page>)?.CurrentPage;
            }
            return chain;
        }

        // ---- finding things on the screen ----

        /// <summary>An element by its number on the screen, x:Name or field name of a page on show, or text.</summary>
        Element Find(string name)
        {
            var e = Try(name) ?? throw new PhoneError($"no '{name}' on this screen");
            var page = Page;
            for (var x = e; x != page; x = x.Parent)
                if (x == null || x is VisualElement v && !v.IsVisible) throw new PhoneError($"'{name}' is not on show");
            return e;
        }

        Element Try(string name)
        {
            if (int.TryParse(name.TrimStart('#'), out int n))
                return n >= 1 && n <= numbers.Count ? numbers[n - 1] : null;
            var field = Fields().FirstOrDefault(f => f.name == name).e;
            if (field != null) return field;
            Element found = null;
            if (Page != null)
                Visit(Page, false, (e, _) => found ??= Same(Text(e), name) ? e : null);
            return found;
        }

        /// <summary>Elements in fields of the pages on show (x:Name makes one), leaf first, x:Names first.</summary>
        List<(string name, Element e)> Fields() =>
            Enumerable.Reverse(Chain(false)).SelectMany(p => p.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.DeclaringType.Assembly != typeof(Page).Assembly).OrderBy(f => p.FindByName(f.Name) == null)
                .Select(f => (f.Name, f.GetValue(p) as Element))).Where(f => f.Item2 != null).ToList();

        T Enabled<T>(string name) where T : Element
        {
            var found = Find(name);
            var e = found as T ?? throw new PhoneError($"'{name}' is a {found.GetType().Name}, not {typeof(T).Name}");
            for (Element x = e; x != null; x = x.Parent)
                if (x is VisualElement v && !v.IsEnabled) throw new PhoneError($"'{name}' is disabled");
            return e;
        }

        void Tap(string name)
        {
            var e = Enabled<Element>(name);
            // Only Clicked, together with the button's Command, is raised here. A real tap on a
            // phone also raises Pressed and Released around it.
            if (e is Button b) { b.SendClicked(); return; }
            for (Element x = e; x != null && !(x is Page); x = x.Parent)
                if (x is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer g)
                {
                    g.SendTapped(v);
                    return;
                }
            if (e is InputView i) i.Focus(); else Console.WriteLine("[phone] nothing reacts to a tap there");
        }

        ListView OnlyList()
        {
            var lists = new List<ListView>();
            Visit(Page, false, (e, _) => { if (e is ListView l) lists.Add(l); });
            return lists.Count == 1 ? lists[0] : throw new PhoneError(lists.Count == 0 ? "no list on this screen" : "which list? name it first");
        }

        void TapRow(string rest)
        {
            var (first, more) = Split(rest);
            var list = more != "" ? Try(first) as ListView : null;
            if (list == null) list = OnlyList(); else rest = more;
            var (c, g, i) = Row(list, rest);
            var ctrl = (IListViewController)list;
            if (g < 0) ctrl.NotifyRowTapped(i, c); else ctrl.NotifyRowTapped(g, i, c);
        }

        (Cell c, int g, int i) Row(ListView list, string spec)
        {
            var rows = Rows(list).Where(r => r.i >= 0).ToList();
            if (int.TryParse(spec, out int n) && n >= 0 && n < rows.Count) return rows[n];
            return rows.FirstOrDefault(r => CellText(r.c).IndexOf(spec, StringComparison.OrdinalIgnoreCase) >= 0 && spec != "") is var row && row.c != null
                ? row : throw new PhoneError($"the list has no row '{spec}'");
        }

        /// <summary>The rows of a list as the renderer realizes them; a group's header has index -1.</summary>
        static IEnumerable<(Cell c, int g, int i)> Rows(ListView lv)
        {
            var items = lv.TemplatedItems;
            for (int k = 0; k < items.Count; k++)
            {
                if (!lv.IsGroupingEnabled) { yield return (items[k], -1, k); continue; }
                var group = ((ITemplatedItemsList<Cell>)items).GetGroup(k);
                yield return (group.HeaderContent, k, -1);
                for (int j = 0; j < group.Count; j++) yield return (group[j], k, j);
            }
        }

        /// <summary>Walks what is on show (skipping what is not visible), marking what a tap reaches; a list's
        /// header is walked before the list itself.</summary>
        static void Visit(Element e, bool tappable, Action<Element, bool> f)
        {
            if (e == null || e is VisualElement v && !v.IsVisible) return;
            tappable |= e is View w && w.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (e is ListView lv)
            {
                Visit(((IListViewController)lv).HeaderElement, tappable, f);
                f(e, tappable);
                return;
            }
            f(e, tappable);
            foreach (var c in ((IElementController)e).LogicalChildren.ToList()) Visit(c, tappable, f);
        }

        // ---- printing ----

        string Print()
        {
            var sb = new StringBuilder();
            var chain = Chain(false);
            var leaf = chain.LastOrDefault();
            numbers.Clear();
            if (leaf == null) return "== (no page)\n";
            var names = new Dictionary<Element, string>();
            foreach (var (n, e) in Fields()) names.TryAdd(e, n);

            sb.Append("== ").Append(string.IsNullOrEmpty(leaf.Title) ? "" : leaf.Title + " ").Append('[').Append(leaf.GetType().Name).Append(']');
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            if (nav != null && nav.Navigation.NavigationStack.Count > 1) sb.Append(" · back");
            if (chain.OfType<FlyoutPage>().Any(f => !f.IsPresented)) sb.Append(" · menu");
            foreach (var tabs in chain.OfType<TabbedPage>())
                sb.Append(" · tabs: ").Append(string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
            var tools = chain.SelectMany(p => p.ToolbarItems).Select(i => i.Text).ToList();
            if (tools.Count > 0) sb.Append(" · tools: ").Append(string.Join(", ", tools));
            sb.AppendLine();

            Visit(leaf, false, (e, tap) =>
            {
                string name = names.TryGetValue(e, out var nm) ? nm : null, line = null;
                string Named(string kind) => kind + (name == null ? "" : " " + name) + ": ";
                switch (e)
                {
                    case Label l:
                        var text = Text(l);
                        if (name != null || !string.IsNullOrEmpty(text)) line = (name == null ? "" : name + ": ") + text;
                        break;
                    case InputView i:
                        line = Named(e is Entry ? "Entry" : e is Editor ? "Editor" : e.GetType().Name) + Quote(i.Text)
                            + (string.IsNullOrEmpty(i.Text) && !string.IsNullOrEmpty(i.Placeholder) ? $" ({i.Placeholder})" : "");
                        break;
                    case Button b: line = "Button" + (name == null ? "" : " " + name) + $" [{b.Text ?? (b.ImageSource as FileImageSource)?.File}]"; break;
                    case Picker p:
                        line = Named("Picker") + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-")
                            + "  {" + string.Join("|", p.Items.Take(8)) + (p.Items.Count > 8 ? $"|… {p.Items.Count - 8} more" : "") + "}";
                        break;
                    case DatePicker d: line = Named("Date") + d.Date.ToString(d.Format, CultureInfo.InvariantCulture); break;
                    case Switch s: line = Named("Switch") + (s.IsToggled ? "on" : "off"); break;
                    case ActivityIndicator a when a.IsRunning: line = "(busy)"; break;
                    case Image i when name != null || i.GestureRecognizers.Count > 0: line = Named("Image") + (i.Source as FileImageSource)?.File; break;
                    case ListView lv:
                        var rows = Rows(lv).ToList();
                        line = Named("List") + rows.Count(r => r.i >= 0) + " rows"
                            + (lv.IsRefreshing ? " (refreshing)" : Refreshable(lv) ? " (pull to refresh)" : "");
                        int k = 0;
                        foreach (var (c, _, i) in rows)
                            line += "\n    " + (i < 0 ? "-- " + CellText(c) : (Equals(lv.SelectedItem, c.BindingContext) && c.BindingContext != null ? ">" : "")
                                + k++ + ": " + CellText(c) + (c.HasContextActions ? "  {" + string.Join(", ", c.ContextActions.Select(m => m.Text)) + "}" : ""));
                        break;
                }
                if (line == null) return;
                if (e is VisualElement ve && !ve.IsEnabled) line += " (disabled)";
                if (tap && !(e is Button)) line += " (tap)";
                numbers.Add(e);
                sb.Append('#').Append(numbers.Count).Append(' ').AppendLine(line);
            });
            foreach (var a in alerts)
                sb.Append("!! alert ").Append(Quote(a.Title)).Append(": ").Append(a.Message)
                  .Append(a.Accept == null ? "" : $"  [{a.Accept}]").Append(a.Cancel == null ? "" : $"  [{a.Cancel}]").AppendLine();
            return sb.ToString();
        }

        static string CellText(Cell c)
        {
            var texts = new List<string>();
            Visit((c as ViewCell)?.View, false, (e, _) => { if (e is Label l && !string.IsNullOrEmpty(Text(l))) texts.Add(Text(l)); });
            return string.Join(" | ", texts);
        }

        static string Text(Element e) => e is Label l ? l.FormattedText?.ToString() ?? l.Text : e is Button b ? b.Text : null;
        static bool Refreshable(ListView lv) => lv.IsPullToRefreshEnabled && ((IListViewController)lv).RefreshAllowed;
        static string Quote(string s) => "\"" + s + "\"";
        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static (string, string) Split(string s)
        {
            int sp = s.IndexOf(' ');
            return sp < 0 ? (s, "") : (s.Substring(0, sp), s.Substring(sp + 1).Trim());
        }

        static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            var at = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("MyResident"));
            return e.GetType().Name + ": " + e.Message + (at == null ? "" : " (" + at + ")");
        }

        /// <summary>What the platform sets up once before any App; notes the app's statics as first loaded.</summary>
        static void Setup()
        {
            if (appStatics != null) return;
            services.Loop = () => current.loop;
            Device.PlatformServices = services;
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            DependencyService.RegisterSingleton<IDeserializer>(props);
            MessagingCenter.Subscribe<Page, AlertArguments>(services, Page.AlertSignalName, (page, args) => current.alerts.Add(args));
            appStatics = new[] { typeof(App).Assembly, typeof(CrossFirebasePushNotification).Assembly }.SelectMany(a => a.GetTypes())
                .Where(t => !t.ContainsGenericParameters && !t.Name.Contains("<"))
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly && !f.Name.Contains("<"))
                .ToDictionary(f => f, f => f.GetValue(null));
        }
    }
}
