// Stand-in for the Android views Xamarin.Forms' renderers would draw: one text picture of what the phone
// shows (the current page's title, toolbar and visible elements in order, list rows numbered, open
// alerts), and the controls on it that the screen's commands can reach.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace AndroidStandIn
{
    // A control on the screen and the names it can be reached by (AutomationId, x:Name, placeholder,
    // text, title, the label before it).
    internal sealed class ScreenControl
    {
        public Element Element;
        public readonly List<string> Names = new List<string>();
        public string Label;

        public void Name(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
                Names.Add(ScreenView.Clean(name).Trim());
        }
    }

    internal sealed class ScreenRow
    {
        public int Group;
        public int Index;
        public Cell Cell;
        public string Text;
    }

    internal sealed class ScreenList
    {
        public ListView View;
        public string Name;
        public readonly List<ScreenRow> Rows = new List<ScreenRow>();
        public readonly List<ScreenRow> Headers = new List<ScreenRow>();
    }

    internal sealed class ScreenView
    {
        public readonly List<string> Lines = new List<string>();
        public readonly List<ScreenControl> Controls = new List<ScreenControl>();
        public readonly List<ScreenList> Lists = new List<ScreenList>();
        public readonly List<ToolbarItem> Toolbar = new List<ToolbarItem>();
        public Page Page;
        public NavigationPage BackTarget;
        public FlyoutPage Flyout;
        public bool MenuOpen;

        string lastLabel;
        int datePickers, timePickers;
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Cell, object> drawnCells = new System.Runtime.CompilerServices.ConditionalWeakTable<Cell, object>();

        public string Text
        {
            get { return string.Join("\n", Lines); }
        }

        // What is on top: the last modal page, else the main page; a FlyoutPage shows its Detail (or its
        // menu while presented), a NavigationPage its CurrentPage.
        public static ScreenView Take(Application app, bool background, IEnumerable<string> popups)
        {
            var view = new ScreenView();
            var root = app?.MainPage;
            if (root == null)
            {
                view.Lines.Add("=== (nothing shown) ===");
                view.AddPopups(popups);
                view.Lines.Add("=== end ===");
                return view;
            }

            var modals = root.Navigation.ModalStack;
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : root;
            var chain = new List<Page>();
            while (true)
            {
                chain.Add(page);
                if (page is FlyoutPage flyout)
                {
                    view.Flyout = flyout;
                    if (flyout.IsPresented)
                    {
                        view.MenuOpen = true;
                        page = flyout.Flyout;
                    }
                    else
                        page = flyout.Detail;
                }
                else if (page is NavigationPage nav)
                {
                    if (nav.StackDepth > 1 && NavigationPage.GetHasBackButton(nav.CurrentPage))
                        view.BackTarget = nav;
                    page = nav.CurrentPage;
                }
                else if (page is MultiPage<Page> multi)
                    page = multi.CurrentPage;
                else
                    break;
                if (page == null)
                    break;
            }
            view.Page = chain[chain.Count - 1];

            var title = Clean(view.Page.Title ?? "");
            if (view.MenuOpen)
                title = "Menu" + (title.Length > 0 ? ": " + title : "");
            view.Lines.Add("=== " + title + " ===");
            if (background)
                view.Lines.Add("(app in background)");
            if (chain.Any(p => p.IsBusy))
                view.Lines.Add("(busy)");

            if (!view.MenuOpen)
                foreach (var p in chain)
                    view.Toolbar.AddRange(p.ToolbarItems);
            var bar = new List<string>();
            if (view.BackTarget != null && !view.MenuOpen)
                bar.Add("[<]");
            foreach (var item in view.Toolbar)
                // Items that share a text are told apart by their icon, as a phone shows them.
                bar.Add("[" + Clean(item.Text ?? item.AutomationId ?? "") + (view.Toolbar.Count(t => t.Text == item.Text) > 1 && item.IconImageSource is FileImageSource icon ? " (" + icon.File + ")" : "") + "]" + (item.IsEnabled ? "" : " (disabled)"));
            if (bar.Count > 0)
                view.Lines.Add("toolbar: " + string.Join(" ", bar));

            view.Walk(view.Page, view.Lines);
            view.AddPopups(popups);
            view.Lines.Add("=== end ===");
            return view;
        }

        void AddPopups(IEnumerable<string> popups)
        {
            foreach (var line in popups)
                Lines.Add(line);
        }

        // Private-use characters are icon-font glyphs: nothing to read on a text screen.
        public static string Clean(string text)
        {
            if (text == null)
                return "";
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (c >= '\uE000' && c <= '\uF8FF')
                    continue;
                sb.Append(c == '\r' ? ' ' : c);
            }
            return sb.ToString();
        }

        static bool Shown(Element e)
        {
            return !(e is VisualElement ve) || ve.IsVisible;
        }

        static IEnumerable<Element> Children(Element e)
        {
            return ((IElementController)e).LogicalChildren;
        }

        ScreenControl Add(Element e, params string[] names)
        {
            var control = new ScreenControl { Element = e };
            control.Name(e.AutomationId);
            control.Name(e.StyleId);
            foreach (var n in names)
                control.Name(n);
            // A label names the one control that follows it.
            control.Label = lastLabel;
            lastLabel = null;
            Controls.Add(control);
            return control;
        }

        static string Id(Element e, string fallback)
        {
            var id = !string.IsNullOrEmpty(e.AutomationId) ? e.AutomationId : e.StyleId;
            if (string.IsNullOrEmpty(id))
                return Clean(fallback ?? "");
            if (!string.IsNullOrEmpty(fallback) && fallback != id)
                return id + " (" + Clean(fallback) + ")";
            return id;
        }

        internal static bool Tappable(IGestureRecognizers v)
        {
            return v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        void Walk(Element e, List<string> output)
        {
            if (e is DatePicker watched)
                Screen.Watch(watched);
            if (!Shown(e))
                return;
            switch (e)
            {
                case Label label:
                    WalkLabel(label, output);
                    return;
                case Button button:
                    output.Add("[" + Clean(button.Text ?? button.AutomationId ?? "") + "]" + (button.IsEnabled ? "" : " (disabled)"));
                    Add(button, button.Text);
                    return;
                case ImageButton imageButton:
                    output.Add("[" + Id(imageButton, Source(imageButton.Source)) + "]" + (imageButton.IsEnabled ? "" : " (disabled)"));
                    Add(imageButton, Source(imageButton.Source));
                    return;
                case InputView input:
                    var kind = input is Editor ? "Editor" : input is SearchBar ? "SearchBar" : "Entry";
                    var shown = input.Text ?? "";
                    if (input is Entry entry && entry.IsPassword)
                        shown = new string('*', shown.Length);
                    var name = Id(input, !string.IsNullOrEmpty(input.Placeholder) ? input.Placeholder : lastLabel);
                    output.Add(kind + (name.Length > 0 ? " " + name : "") + ": " + shown + (input.IsEnabled && !input.IsReadOnly ? "" : " (read-only)"));
                    // A field with no name at all is reached by its kind ("Entry", "Editor").
                    Add(input, input.Placeholder, name.Length == 0 ? kind : null);
                    return;
                case Switch sw:
                    output.Add("Switch" + Named(sw) + ": " + (sw.IsToggled ? "on" : "off") + (sw.IsEnabled ? "" : " (disabled)"));
                    Add(sw);
                    return;
                case CheckBox box:
                    output.Add("CheckBox" + Named(box) + ": " + (box.IsChecked ? "[x]" : "[ ]") + (box.IsEnabled ? "" : " (disabled)"));
                    Add(box);
                    return;
                case Picker picker:
                    var options = picker.Items.Select((item, i) => (i + 1) + " " + Clean(item));
                    output.Add("Picker" + Named(picker, picker.Title) + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Clean(picker.Items[picker.SelectedIndex]) : "") + "  {" + string.Join(" | ", options) + "}");
                    Add(picker, picker.Title);
                    return;
                case DatePicker date:
                    output.Add("DatePicker" + Named(date) + ": " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    // Each date or time picker is also reached as the Nth of its kind ("TimePicker 2").
                    Add(date, "DatePicker " + ++datePickers);
                    return;
                case TimePicker time:
                    output.Add("TimePicker" + Named(time) + ": " + new DateTime(2000, 1, 1).Add(time.Time).ToString("HH:mm", CultureInfo.InvariantCulture));
                    Add(time, "TimePicker " + ++timePickers);
                    return;
                case ListView list:
                    WalkList(list, output);
                    return;
                case WebView web:
                    output.Add("WebView: " + WebSource(web.Source));
                    return;
                case Image image:
                    if (Tappable(image))
                    {
                        output.Add("[" + Id(image, Source(image.Source)) + "]");
                        Add(image, Source(image.Source));
                    }
                    return;
                case ActivityIndicator _:
                case BoxView _:
                    return;
            }
            if (e is Xamarin.Forms.Maps.Map map)
            {
                MapView.Print(map, output);
                return;
            }
            if (e is View view && Tappable(view))
            {
                // A tappable layout is reached by its own names or by the texts inside it.
                var inner = new List<string>();
                var control = Add(view);
                foreach (var child in Children(e))
                    Walk(child, inner);
                foreach (var line in inner)
                    control.Name(line);
                output.AddRange(inner);
                return;
            }
            foreach (var child in Children(e))
                Walk(child, output);
        }

        string Named(Element e, string extra = null)
        {
            var name = Id(e, !string.IsNullOrEmpty(extra) ? extra : lastLabel);
            return name.Length > 0 ? " " + name : "";
        }

        void WalkLabel(Label label, List<string> output)
        {
            string text;
            if (label.FormattedText != null)
                text = string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            else
                text = label.Text;
            text = Clean(text);
            if (string.IsNullOrWhiteSpace(text))
                return;
            // A label right after a switch or check box (its caption beside it) names it too.
            if (output.Count > 0 && Controls.Count > 0 && (output[output.Count - 1].StartsWith("Switch") || output[output.Count - 1].StartsWith("CheckBox")))
                Controls[Controls.Count - 1].Name(text);
            output.Add(text);
            if (Tappable(label))
                Add(label, text);
            if (label.FormattedText != null)
                foreach (var span in label.FormattedText.Spans)
                    if (Tappable(span))
                    {
                        var control = new ScreenControl { Element = span };
                        control.Name(span.Text);
                        Controls.Add(control);
                    }
            lastLabel = text;
        }

        void WalkList(ListView list, List<string> output)
        {
            var screenList = new ScreenList { View = list };
            screenList.Name = !string.IsNullOrEmpty(list.AutomationId) ? list.AutomationId : !string.IsNullOrEmpty(list.StyleId) ? list.StyleId : "#" + (Lists.Count + 1);
            Lists.Add(screenList);
            output.Add("List " + screenList.Name + ":");
            if (list.Header is View header)
                Walk(header, output);

            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var headerCell = group.HeaderContent;
                    if (headerCell != null)
                    {
                        var headerRow = new ScreenRow { Group = g, Index = -1, Cell = headerCell, Text = CellText(headerCell) };
                        screenList.Headers.Add(headerRow);
                        output.Add("  -- " + headerRow.Text + " --");
                    }
                    for (int i = 0; i < group.Count; i++)
                        AddRow(screenList, g, i, group[i], output);
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                    AddRow(screenList, 0, i, items[i], output);
            }
            if (screenList.Rows.Count == 0)
                output.Add("  (empty)");
            if (list.Footer is View footer)
                Walk(footer, output);
        }

        void AddRow(ScreenList screenList, int group, int index, Cell cell, List<string> output)
        {
            var row = new ScreenRow { Group = group, Index = index, Cell = cell, Text = CellText(cell) };
            screenList.Rows.Add(row);
            // A row drawn for the first time comes into view, as the list's renderer tells the ListView.
            if (!drawnCells.TryGetValue(cell, out _))
            {
                drawnCells.Add(cell, null);
                screenList.View.SendCellAppearing(cell);
            }
            output.Add("  " + screenList.Rows.Count + ". " + row.Text + (cell is ViewCell v && AllBold(v.View) == true ? " (bold)" : "") + (cell.IsEnabled ? "" : " (disabled)"));
        }

        // Whether every text shown in the view is bold (null: no text).
        static bool? AllBold(Element e)
        {
            if (e == null || !Shown(e))
                return null;
            if (e is Label label)
            {
                if (label.FormattedText == null)
                    return string.IsNullOrWhiteSpace(label.Text) ? (bool?)null : label.FontAttributes.HasFlag(FontAttributes.Bold);
                var spans = label.FormattedText.Spans.Where(sp => !string.IsNullOrWhiteSpace(sp.Text)).ToList();
                return spans.Count == 0 ? (bool?)null : spans.All(sp => sp.FontAttributes.HasFlag(FontAttributes.Bold));
            }
            bool? all = null;
            foreach (var child in Children(e))
            {
                var bold = AllBold(child);
                if (bold != null)
                    all = (all ?? true) && bold.Value;
            }
            return all;
        }

        string CellText(Cell cell)
        {
            var parts = new List<string>();
            switch (cell)
            {
                case TextCell text:
                    parts.Add(Clean(text.Text));
                    if (!string.IsNullOrEmpty(text.Detail))
                        parts.Add(Clean(text.Detail));
                    break;
                case SwitchCell sw:
                    parts.Add(Clean(sw.Text) + ": " + (sw.On ? "on" : "off"));
                    break;
                case EntryCell entry:
                    parts.Add(Clean(entry.Label) + ": " + Clean(entry.Text));
                    break;
                case ViewCell viewCell:
                    if (viewCell.View != null)
                        Walk(viewCell.View, parts);
                    break;
            }
            return string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                default: return null;
            }
        }

        static string WebSource(WebViewSource source)
        {
            switch (source)
            {
                case UrlWebViewSource url: return url.Url;
                case HtmlWebViewSource html: return "(html) " + Clean(html.Html?.Length > 80 ? html.Html.Substring(0, 80) + "..." : html.Html);
                default: return "(blank)";
            }
        }
    }

    // The Xamarin.Forms.Maps Map: its region, pins, and the circles of a map view that carries a Circles
    // list (the app's own map draws those), which are read by property name.
    internal static class MapView
    {
        public static void Print(Xamarin.Forms.Maps.Map map, List<string> output)
        {
            if (!Xamarin.FormsMaps.IsInitialized)
            {
                output.Add("Map: (not initialised: Xamarin.FormsMaps.Init was not called)");
                return;
            }
            var line = "Map";
            if (map.VisibleRegion != null)
                line += " region " + Position(map.VisibleRegion.Center) + " r=" + Meters(map.VisibleRegion.Radius.Meters);
            if (map.IsShowingUser)
                line += " (showing user)";
            output.Add(line + ":");
            int count = 0;
            foreach (var pin in map.Pins)
            {
                output.Add("  pin " + Position(pin.Position) + " " + ScreenView.Clean(pin.Label));
                count++;
            }
            if (map.GetType().GetProperty("Circles")?.GetValue(map) is IEnumerable circles)
            {
                foreach (var circle in circles)
                {
                    var position = circle.GetType().GetProperty("Position")?.GetValue(circle);
                    var radius = circle.GetType().GetProperty("Radius")?.GetValue(circle);
                    output.Add("  circle " + (position is Xamarin.Forms.Maps.Position p ? Position(p) : "?") + " r=" + (radius is double r ? Meters(r) : "?"));
                    count++;
                }
            }
            if (count == 0)
                output.Add("  (no pins)");
        }

        static string Position(Xamarin.Forms.Maps.Position position)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######}", position.Latitude, position.Longitude);
        }

        static string Meters(double meters)
        {
            return meters.ToString("0.#", CultureInfo.InvariantCulture) + "m";
        }
    }
}
