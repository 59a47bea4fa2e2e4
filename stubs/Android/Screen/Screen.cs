// Stand-in for the phone's display and touch screen: a text console. It runs the main-thread loop, shows
// the page of the activity that called LoadApplication after every command, and turns the commands read
// from standard input (one a line, until `quit` or the end of input) into what a user's taps, typing and
// the device's buttons would do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidStandIn
{
    public static class Screen
    {
        static MainLoop loop;
        static FormsAppCompatActivity activity;
        static Xamarin.Forms.Application app;
        static Popups popups;
        static bool background;
        static volatile bool ended;
        static int exitCode;
        static List<Page> appeared = new List<Page>();
        static readonly List<string> notices = new List<string>();

        // Runs start on the main thread (the host creates the app and its activity there and drives their
        // start), then the commands from standard input. Returns the program's exit code: 0, or 1 when the
        // app crashed.
        public static int Run(Action start)
        {
            loop = new MainLoop();
            loop.AfterWork = AfterWork;
            loop.Crashed = ex =>
            {
                Console.WriteLine("FATAL EXCEPTION: main");
                Console.WriteLine(ex);
                Console.Out.Flush();
                exitCode = 1;
            };
            loop.Post(start);
            var reader = new Thread(ReadCommands) { IsBackground = true, Name = "screen input" };
            reader.Start();
            loop.Run();
            Console.Out.Flush();
            return exitCode;
        }

        // LoadApplication hands the app over: its pages are shown from now on.
        internal static void Show(FormsAppCompatActivity shownBy, Xamarin.Forms.Application application)
        {
            activity = shownBy;
            app = application;
            if (popups == null)
            {
                popups = new Popups();
                popups.Subscribe();
            }
        }

        // Something the device did outside the app's pages (an opened link...), shown with the next screen.
        public static void Notice(string text)
        {
            lock (notices)
                notices.Add(text);
        }

        internal static void RequestQuit()
        {
            activity?.Finish();
        }

        static void ReadCommands()
        {
            Settle();
            Print();
            string line;
            while (!ended && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                var word = line.Split(' ')[0].ToLowerInvariant();
                var rest = line.Substring(word.Length).Trim();
                if (word == "quit")
                    break;
                if (word == "wait")
                {
                    Wait(rest);
                    continue;
                }
                string message = null;
                if (!loop.Invoke(() => message = Execute(word, rest), true))
                    return;
                if (message != null)
                    Console.WriteLine("! " + message);
                Settle();
                if (!Print())
                    return;
            }
            loop.Invoke(Quit, true);
        }

        static void Quit()
        {
            if (ended)
                return;
            End("=== quit ===");
        }

        // Ends the activity as Android does (paused and stopped unless already in the background, then
        // destroyed), and with it the program.
        static void End(string line)
        {
            if (!background)
            {
                activity?.PerformPause();
                activity?.PerformStop();
            }
            activity?.PerformDestroy();
            ended = true;
            Console.WriteLine(line);
            loop.Stop();
        }

        // Lets the work a command started run until the app is quiet (0.15 s with nothing done), at most 2 s;
        // slower work (a server call) is for `wait`.
        static void Settle()
        {
            var until = DateTime.UtcNow.AddSeconds(2);
            while (DateTime.UtcNow < until && !loop.HasEnded)
            {
                Thread.Sleep(25);
                if (loop.IsIdleFor(TimeSpan.FromMilliseconds(150)))
                    return;
            }
        }

        // A date picker's dialog opens when the picker asks for the focus.
        internal static void Watch(DatePicker picker)
        {
            popups?.Watch(picker);
        }

        static ScreenView Take()
        {
            var lines = popups?.Showing().SelectMany(p => p.Lines()) ?? Enumerable.Empty<string>();
            return ScreenView.Take(app, background, lines);
        }

        static bool Print()
        {
            string text = null;
            if (!loop.Invoke(() =>
            {
                List<string> shown;
                lock (notices)
                {
                    shown = notices.ToList();
                    notices.Clear();
                }
                text = string.Concat(shown.Select(n => "[" + n + "]\n")) + Take().Text;
            }, false))
                return false;
            Console.WriteLine(text);
            return true;
        }

        static void Wait(string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            double seconds = 20;
            var text = rest;
            if (words.Length > 1 && double.TryParse(words[words.Length - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s))
            {
                seconds = s;
                text = rest.Substring(0, rest.LastIndexOf(' ')).Trim();
            }
            text = Unquote(text);
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                bool found = false;
                if (!loop.Invoke(() => found = Take().Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0, false))
                    return;
                if (found)
                    break;
                if (DateTime.UtcNow >= until)
                {
                    Console.WriteLine("! wait failed: \"" + text + "\" not on the screen after " + seconds + " s");
                    break;
                }
                Thread.Sleep(100);
            }
            Settle();
            Print();
        }

        // After each piece of the app's work: every page in the app's tree is platform-enabled (so its
        // alerts reach the screen) and the pages that came into or went out of view hear of it, as
        // Xamarin.Forms' renderers tell them on Android.
        static void AfterWork()
        {
            if (app == null || ended)
                return;
            for (int pass = 0; pass < 5; pass++)
            {
                var all = new List<Page>();
                var shown = new List<Page>();
                var root = app.MainPage;
                if (root != null)
                {
                    var modals = root.Navigation.ModalStack;
                    Collect(root, all, modals.Count == 0 ? shown : null);
                    for (int i = 0; i < modals.Count; i++)
                        Collect(modals[i], all, i == modals.Count - 1 ? shown : null);
                }
                foreach (var page in all)
                    if (!page.IsPlatformEnabled)
                        page.IsPlatformEnabled = true;
                var gone = appeared.Where(p => !shown.Contains(p)).Reverse().ToList();
                var come = shown.Where(p => !appeared.Contains(p)).ToList();
                appeared = shown;
                if (gone.Count == 0 && come.Count == 0)
                    break;
                foreach (var page in gone)
                    page.SendDisappearing();
                foreach (var page in come)
                    page.SendAppearing();
            }
            foreach (var web in appeared.SelectMany(WebViews).ToList())
                Load(web, null);
            if (activity != null && activity.IsFinishing)
                End("=== activity finished ===");
        }

        // The web views of a shown page load their source as Android's renderer does: Navigating, then
        // Navigated unless the page cancelled it. `link URL` is the user following a link in the page.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, WebViewSource> loaded = new System.Runtime.CompilerServices.ConditionalWeakTable<WebView, WebViewSource>();

        static IEnumerable<WebView> WebViews(Element e)
        {
            if (e is WebView web)
                return new[] { web };
            return ((IElementController)e).LogicalChildren.SelectMany(WebViews);
        }

        static void Load(WebView web, string link)
        {
            var source = link != null ? new UrlWebViewSource { Url = link } : web.Source;
            if (source == null || (link == null && loaded.TryGetValue(web, out var last) && last == source))
                return;
            var url = (source as UrlWebViewSource)?.Url;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)web).SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            if (link != null)
                web.Source = source;
            loaded.AddOrUpdate(web, source);
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }

        static string Link(string url)
        {
            var web = appeared.SelectMany(WebViews).LastOrDefault();
            if (web == null)
                return "link: no web page on the screen";
            Load(web, url);
            return null;
        }

        static void Collect(Page page, List<Page> all, List<Page> shown)
        {
            if (page == null)
                return;
            all.Add(page);
            shown?.Add(page);
            switch (page)
            {
                case FlyoutPage flyout:
                    Collect(flyout.Flyout, all, shown);
                    Collect(flyout.Detail, all, shown);
                    break;
                case NavigationPage nav:
                    foreach (var child in nav.Navigation.NavigationStack)
                        Collect(child, all, child == nav.CurrentPage ? shown : null);
                    break;
                case MultiPage<Page> multi:
                    foreach (var child in multi.Children)
                        Collect(child, all, child == multi.CurrentPage ? shown : null);
                    break;
            }
        }

        static string Unquote(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                return text.Substring(1, text.Length - 2);
            return text;
        }

        // Splits "TARGET VALUE" where VALUE is the last word.
        static (string target, string value) LastWord(string rest)
        {
            var at = rest.LastIndexOf(' ');
            if (at < 0)
                return ("", rest);
            return (Unquote(rest.Substring(0, at)), rest.Substring(at + 1));
        }

        // Runs one command on the main thread; answers a message for the user, or null.
        static string Execute(string word, string rest)
        {
            if (ended)
                return null;
            // An open alert or action sheet is modal: the page under it takes no touch until `answer` or
            // `back` closes it (the open date dialog takes `date yyyy-MM-dd`).
            if (PageCommands.Contains(word) && popups?.Showing().Count > 0 && !(word == "date" && LastWord(rest).target.Length == 0))
                return word + ": an alert is open (answer it, or back)";
            switch (word)
            {
                case "show":
                    return null;
                case "type":
                    return Type(rest);
                case "tap":
                    return Tap(Take(), Unquote(rest));
                case "select":
                    return Select(rest);
                case "hold":
                    return Hold(rest);
                case "pick":
                case "date":
                case "time":
                    return Set(word, rest);
                case "toggle":
                    return Toggle(Unquote(rest));
                case "menu":
                    return Menu(Unquote(rest));
                case "back":
                    return Back();
                case "link":
                    return Link(Unquote(rest));
                case "answer":
                    return Answer(Unquote(rest));
                case "gps":
                    return DeviceHooks.Gps(rest);
                case "permission":
                    return DeviceHooks.Permission(rest);
                case "sleep":
                    if (background)
                        return "the app is already in the background";
                    activity.PerformPause();
                    activity.PerformStop();
                    background = true;
                    return null;
                case "resume":
                    if (!background)
                        return "the app is already in the foreground";
                    activity.PerformRestart();
                    activity.PerformStart();
                    activity.PerformResume();
                    background = false;
                    return null;
                default:
                    return "unknown command: " + word + " (show, type, tap, select, hold, pick, date, time, toggle, menu, back, link, answer, gps, permission, wait, sleep, resume, quit)";
            }
        }

        static readonly string[] PageCommands = { "type", "tap", "select", "hold", "pick", "date", "time", "toggle", "menu", "link" };

        static bool Same(string a, string b)
        {
            return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static bool Has(string a, string b)
        {
            return a != null && b.Length > 0 && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // The control a target names: its AutomationId, x:Name, placeholder, text or title, then the label
        // before it; then the same names containing the target.
        static ScreenControl Find(ScreenView view, string target, Func<Element, bool> kind)
        {
            var candidates = view.Controls.Where(c => kind(c.Element)).ToList();
            var found = candidates.FirstOrDefault(c => c.Names.Any(n => Same(n, target)));
            if (found != null)
                return found;
            if (FindByName(view.Page, target) is Element named)
            {
                found = candidates.FirstOrDefault(c => c.Element == named);
                if (found != null)
                    return found;
            }
            return candidates.FirstOrDefault(c => Same(c.Label, target))
                ?? candidates.FirstOrDefault(c => c.Names.Any(n => Has(n, target)))
                ?? candidates.FirstOrDefault(c => Has(c.Label, target));
        }

        // An empty target is the first control of its kind on the screen.
        static ScreenControl FindOrFirst(ScreenView view, string target, Func<Element, bool> kind)
        {
            return target.Length == 0 ? view.Controls.FirstOrDefault(c => kind(c.Element)) : Find(view, target, kind);
        }

        // The element the page's XAML names x:Name="name".
        static object FindByName(Page page, string name)
        {
            if (Xamarin.Forms.Internals.NameScope.GetNameScope(page) == null)
                return null;
            return page.FindByName(name);
        }

        static string Type(string rest)
        {
            string target, text;
            if (rest.StartsWith("\""))
            {
                var close = rest.IndexOf('"', 1);
                if (close < 0)
                    return "type: missing closing quote";
                target = rest.Substring(1, close - 1);
                text = rest.Substring(close + 1).Trim();
            }
            else
            {
                var space = rest.IndexOf(' ');
                target = space < 0 ? rest : rest.Substring(0, space);
                text = space < 0 ? "" : rest.Substring(space + 1).Trim();
            }
            text = Unquote(text);
            var control = Find(Take(), target, e => e is InputView);
            if (control == null)
                return "type: no field \"" + target + "\" on the screen";
            var input = (InputView)control.Element;
            if (!input.IsEnabled || input.IsReadOnly)
                return "type: \"" + target + "\" is read-only";
            input.Text = text;
            return null;
        }

        static bool IsTappable(Element e)
        {
            return e is Button || e is ImageButton || e is Span || (e is View v && ScreenView.Tappable(v));
        }

        static string Tap(ScreenView view, string target)
        {
            if (target.Length == 0)
                return "tap: what? (tap TARGET)";
            if (target == "<" && view.BackTarget != null && !view.MenuOpen)
            {
                // The toolbar's up arrow pops the navigation stack.
                view.BackTarget.PopAsync();
                return null;
            }
            var control = Find(view, target, IsTappable);
            if (control != null)
                return TapControl(control.Element, target);

            var item = view.Toolbar.FirstOrDefault(t => Same(t.Text, target) || Same(t.AutomationId, target))
                ?? view.Toolbar.FirstOrDefault(t => Has(t.Text, target))
                ?? view.Toolbar.FirstOrDefault(t => t.IconImageSource is FileImageSource f && Has(f.File, target));
            if (item != null)
            {
                if (!item.IsEnabled)
                    return "tap: \"" + target + "\" is disabled";
                ((IMenuItemController)item).Activate();
                return null;
            }

            // A list row (or a group's header row) by its text.
            foreach (var list in view.Lists)
            {
                var row = list.Rows.Concat(list.Headers).FirstOrDefault(r => r.Text.Split(" | ").Any(p => Same(p, target)));
                if (row != null)
                    return TapRow(list, row);
            }
            return "tap: nothing called \"" + target + "\" to tap on the screen";
        }

        static string TapControl(Element element, string target)
        {
            switch (element)
            {
                case Button button:
                    if (!button.IsEnabled)
                        return "tap: \"" + target + "\" is disabled";
                    ((IButtonController)button).SendClicked();
                    return null;
                case ImageButton imageButton:
                    if (!imageButton.IsEnabled)
                        return "tap: \"" + target + "\" is disabled";
                    ((IButtonController)imageButton).SendClicked();
                    return null;
                case Span span:
                    var owner = span.Parent;
                    while (owner != null && !(owner is View))
                        owner = owner.Parent;
                    foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped((View)owner);
                    return null;
                case View view:
                    if (!view.IsEnabled)
                        return "tap: \"" + target + "\" is disabled";
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return null;
            }
            return "tap: \"" + target + "\" cannot be tapped";
        }

        static string TapRow(ScreenList list, ScreenRow row)
        {
            if (!list.View.IsEnabled || !row.Cell.IsEnabled)
                return "the row is disabled";
            if (row.Index < 0)
            {
                // A group header is no item: only the cell hears the tap.
                typeof(Cell).GetMethod("OnTapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(row.Cell, null);
                return null;
            }
            // A row whose content has its own tap gesture takes the touch there, as on Android.
            if (row.Cell is ViewCell viewCell && viewCell.View != null && ScreenView.Tappable(viewCell.View))
                return TapControl(viewCell.View, row.Text);
            if (list.View.IsGroupingEnabled)
                list.View.NotifyRowTapped(row.Group, row.Index, row.Cell);
            else
                list.View.NotifyRowTapped(row.Index, row.Cell);
            return null;
        }

        static string Select(string rest)
        {
            var (name, value) = LastWord(rest);
            if (!int.TryParse(value, out var number))
                return "select: N is a row number (select N, or select LIST N)";
            var view = Take();
            if (view.Lists.Count == 0)
                return "select: no list on the screen";
            var list = ListNamed(view, name);
            if (list == null)
                return "select: no list \"" + name + "\" (lists: " + string.Join(", ", view.Lists.Select(l => l.Name)) + ")";
            if (number < 1 || number > list.Rows.Count)
                return "select: list " + list.Name + " has " + list.Rows.Count + " rows";
            return TapRow(list, list.Rows[number - 1]);
        }

        // The list called name (with or without its "#"); no name: the first list on the screen.
        static ScreenList ListNamed(ScreenView view, string name)
        {
            return view.Lists.FirstOrDefault(l => name.Length == 0 || Same(l.Name, name) || Same(l.Name, "#" + name));
        }

        // A long press on a row opens its context actions (answered with `answer ITEM`).
        static string Hold(string rest)
        {
            var (name, value) = LastWord(rest);
            if (!int.TryParse(value, out var number))
                return "hold: N is a row number (hold N, or hold LIST N)";
            var view = Take();
            var list = ListNamed(view, name);
            if (list == null || number < 1 || number > list.Rows.Count)
                return "hold: no row " + number + " on the screen";
            var actions = list.Rows[number - 1].Cell.ContextActions.ToList();
            if (actions.Count == 0)
                return "hold: the row has no context actions";
            var popup = new Popup { Kind = "context actions", Picked = text => ((IMenuItemController)actions.First(a => Same(a.Text, text))).Activate() };
            popup.Buttons.AddRange(actions.Select(a => a.Text));
            popups.Open(popup);
            return null;
        }

        static string Set(string word, string rest)
        {
            var (target, value) = LastWord(rest);
            var view = Take();
            switch (word)
            {
                case "pick":
                {
                    var control = FindOrFirst(view, target, e => e is Picker);
                    if (control == null)
                        return "pick: no picker \"" + target + "\" on the screen";
                    var picker = (Picker)control.Element;
                    int index = int.TryParse(value, out var n) ? n - 1 : picker.Items.ToList().FindIndex(i => Same(i, value));
                    if (index < 0 || index >= picker.Items.Count)
                        return "pick: choose 1 to " + picker.Items.Count;
                    if (!picker.IsEnabled)
                        return "pick: \"" + target + "\" is disabled";
                    picker.SelectedIndex = index;
                    return null;
                }
                case "date":
                {
                    var dialog = target.Length == 0 ? popups?.Showing().LastOrDefault(p => p.DatePicker != null) : null;
                    if (dialog != null)
                    {
                        if (!DateTime.TryParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var picked))
                            return "date: use yyyy-MM-dd";
                        popups.SetDate(dialog, picked);
                        return null;
                    }
                    var control = FindOrFirst(view, target, e => e is DatePicker);
                    if (control == null)
                        return "date: no date picker \"" + target + "\" on the screen";
                    if (!DateTime.TryParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date))
                        return "date: use yyyy-MM-dd";
                    var picker = (DatePicker)control.Element;
                    if (!picker.IsEnabled)
                        return "date: \"" + target + "\" is disabled";
                    if (date < picker.MinimumDate || date > picker.MaximumDate)
                        return "date: outside " + picker.MinimumDate.ToString("yyyy-MM-dd") + " .. " + picker.MaximumDate.ToString("yyyy-MM-dd");
                    picker.Date = date;
                    return null;
                }
                default:
                {
                    var control = FindOrFirst(view, target, e => e is TimePicker);
                    if (control == null)
                        return "time: no time picker \"" + target + "\" on the screen";
                    if (!TimeSpan.TryParseExact(value, @"hh\:mm", System.Globalization.CultureInfo.InvariantCulture, out var time))
                        return "time: use HH:mm";
                    var picker = (TimePicker)control.Element;
                    if (!picker.IsEnabled)
                        return "time: \"" + target + "\" is disabled";
                    picker.Time = time;
                    return null;
                }
            }
        }

        static string Toggle(string target)
        {
            var control = FindOrFirst(Take(), target, e => e is Switch || e is CheckBox);
            if (control == null)
                return "toggle: no switch or check box \"" + target + "\" on the screen";
            var element = (VisualElement)control.Element;
            if (!element.IsEnabled)
                return "toggle: \"" + target + "\" is disabled";
            if (element is Switch sw)
                sw.IsToggled = !sw.IsToggled;
            else
                ((CheckBox)element).IsChecked = !((CheckBox)element).IsChecked;
            return null;
        }

        // The toolbar's menu button opens or closes the flyout; `menu ITEM` opens it and taps the item.
        static string Menu(string item)
        {
            var view = Take();
            if (view.Flyout == null)
                return "menu: this page has no menu";
            if (item.Length == 0)
            {
                view.Flyout.IsPresented = !view.Flyout.IsPresented;
                return null;
            }
            if (!view.Flyout.IsPresented)
            {
                view.Flyout.IsPresented = true;
                view = Take();
            }
            foreach (var list in view.Lists)
            {
                var row = list.Rows.FirstOrDefault(r => r.Text.Split(" | ").Any(p => Same(p, item)))
                    ?? list.Rows.FirstOrDefault(r => Has(r.Text, item));
                if (row != null)
                    return TapRow(list, row);
            }
            return Tap(view, item);
        }

        static string Back()
        {
            var open = popups?.Showing();
            if (open != null && open.Count > 0)
            {
                var top = open[open.Count - 1];
                popups.Close(top);
                top.Cancel();
                return null;
            }
            activity?.OnBackPressed();
            return null;
        }

        static string Answer(string button)
        {
            var open = popups?.Showing() ?? new List<Popup>();
            if (open.Count == 0)
                return "answer: no alert is open";
            for (int i = open.Count - 1; i >= 0; i--)
            {
                var popup = open[i];
                var match = popup.Buttons.FirstOrDefault(b => Same(b, button));
                if (match != null)
                {
                    popups.Close(popup);
                    popup.Answer(match);
                    return null;
                }
            }
            return "answer: the alert has no button \"" + button + "\"";
        }
    }
}
