// The phone's stand-in: reads the page on screen as numbered text lines and does what a finger does to each element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace NorveNex.Phone
{
    /// <summary>One numbered thing on the screen: how it reads, and what a tap or typing does to it (null where nothing happens).</summary>
    sealed class ScreenElement
    {
        public string Line;
        public Action Tap;
        public Action<string> Type;
        public Action Enter;
    }

    sealed class Screen
    {
        // Views made from a CollectionView's item template, kept per list and item so that taps reach the same view.
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        static readonly MethodInfo cellTapped = typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        public readonly List<ScreenElement> Elements = new List<ScreenElement>();
        public string Header;
        bool inItem;

        /// <summary>The page shown: the top modal page, else the main page, down through navigation, flyout and tabbed pages.</summary>
        public static Page Shown(Application app, out List<Page> path)
        {
            path = new List<Page>();
            var modal = app?.MainPage?.Navigation.ModalStack.LastOrDefault();
            var page = modal ?? app?.MainPage;
            while (page != null)
            {
                path.Add(page);
                if (page is NavigationPage nav)
                    page = nav.CurrentPage;
                else if (page is FlyoutPage flyout)
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                else if (page is TabbedPage tabs)
                    page = tabs.CurrentPage;
                else
                    break;
            }
            return path.LastOrDefault();
        }

        public static Screen Read(Application app)
        {
            var screen = new Screen();
            var page = Shown(app, out var path);
            if (page == null)
            {
                screen.Header = "page: (none: the app is not on the screen)";
                return screen;
            }
            bool modal = app.MainPage.Navigation.ModalStack.Contains(path[0]);
            screen.Header = $"page: {page.GetType().Name}" + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"")
                + (path.Count > 1 ? " in " + string.Join(" > ", path.Take(path.Count - 1).Select(p => p.GetType().Name)) : "")
                + (modal ? " (modal)" : "") + (page.IsBusy ? " (busy)" : "");
            foreach (var parent in path)
            {
                if (parent is FlyoutPage flyout)
                    screen.Add("menu" + (flyout.IsPresented ? " (open)" : ""), () => flyout.IsPresented = !flyout.IsPresented);
                if (parent is TabbedPage tabs)
                    foreach (var child in tabs.Children)
                        screen.Add($"tab: {child.Title}" + (child == tabs.CurrentPage ? " (selected)" : ""), () => tabs.CurrentPage = child);
            }
            foreach (var item in path.SelectMany(p => p.ToolbarItems).Distinct())
                screen.Add($"toolbar: {item.Text ?? item.IconImageSource?.ToString()}" + Disabled(item.IsEnabled), () => ((IMenuItemController)item).Activate(), null, item.IsEnabled);
            if (NavigationPage.GetTitleView(page) is View titleView)
                screen.Walk(titleView);
            screen.Walk(page);
            return screen;
        }

        public string Text(IEnumerable<string> waiting)
        {
            var lines = new List<string> { Header };
            for (int i = 0; i < Elements.Count; i++)
                lines.Add($"{i + 1,3}. {Elements[i].Line}");
            lines.AddRange(waiting.Select(w => "waiting: " + w));
            return string.Join(Environment.NewLine, lines);
        }

        void Add(string line, Action tap = null, Action<string> type = null, bool enabled = true, Action enter = null)
        {
            Elements.Add(new ScreenElement { Line = (inItem ? "  " : "") + line?.Replace("\r", "").Replace("\n", " / "), Tap = enabled ? tap : null, Type = enabled ? type : null, Enter = enabled ? enter : null });
        }

        static string Disabled(bool enabled) => enabled ? "" : " (disabled)";

        static string Quote(string s) => string.IsNullOrEmpty(s) ? "" : $" \"{s}\"";

        static void Set(BindableObject target, BindableProperty property, object value) => ((IElementController)target).SetValueFromRenderer(property, value);

        /// <summary>Typing into a field: it gets the focus, the text changes, and it loses the focus again.</summary>
        static Action<string> Typing(VisualElement field, BindableProperty property, Func<string, object> parse = null) => text =>
        {
            // A phone keyboard changes the text one key at a time, with a text change for each
            // key. Here the whole text arrives in one change between gaining and losing the focus,
            // so handlers see only the final value.
            var value = parse == null ? text : parse(text);
            ((IElementController)field).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            Set(field, property, value);
            ((IElementController)field).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        };

        /// <summary>A picker's item by its text (any case) or its number from 1.</summary>
        static int Choose(IList<string> items, string text)
        {
            for (int i = 0; i < items.Count; i++)
                if (string.Equals(items[i], text, StringComparison.OrdinalIgnoreCase) || text == (i + 1).ToString())
                    return i;
            throw new FormatException($"\"{text}\" is not one of the picker's items");
        }

        /// <summary>A finger's tap on a button: pressed, released, clicked.</summary>
        static void Press(IButtonController button)
        {
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
        }

        static TapGestureRecognizer TapOf(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        /// <summary>The label's text as shown: spans joined, markup (TextType Html) stripped.</summary>
        public static string LabelText(Label label)
        {
            var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            return label.TextType == TextType.Html ? StripHtml(text) : text;
        }

        public static string StripHtml(string html)
        {
            if (html == null)
                return null;
            var text = Regex.Replace(html, @"<(br|/p|/div|/li|/h\d)\b[^>]*>", " ", RegexOptions.IgnoreCase);
            text = Regex.Replace(Regex.Replace(text, @"<(script|style)\b.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline), "<[^>]*>", "");
            return Regex.Replace(WebUtility.HtmlDecode(text), @"\s+", " ").Trim();
        }

        /// <summary>The texts of the visible labels and buttons inside, for a list item or a tappable area.</summary>
        static string Gather(Element element)
        {
            var texts = new List<string>();
            void Visit(Element e)
            {
                if (e is VisualElement ve && !ve.IsVisible)
                    return;
                if (e is Label label)
                    texts.Add(LabelText(label));
                else if (e is Button button)
                    texts.Add(button.Text);
                else if (e is TextCell cell)
                    texts.AddRange(new[] { cell.Text, cell.Detail });
                else if (e is ViewCell viewCell)
                    Visit(viewCell.View);
                if (e is Label || e is Button || e is Cell)
                    return;
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Visit(child);
            }
            if (element != null)
                Visit(element);
            return string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()));
        }

        /// <summary>
        /// A phone screen shows only what is scrolled into view. This walk lists every element that
        /// is visible and not asked to be 0 high, however far down a scroll view or list it lies. A
        /// tap can therefore reach a view that a finger could not touch without scrolling first.
        /// </summary>
        void Walk(Element element)
        {
            if (element == null || element is VisualElement visual && (!visual.IsVisible || visual.HeightRequest == 0)) // a view asked to be 0 high shows nothing
                return;
            var tap = element is View view ? TapOf(view) : null;
            switch (element)
            {
                case Label label:
                    if (!inItem || tap != null)
                        Add((tap != null ? "link: " : "label: ") + LabelText(label), tap == null ? (Action)null : () => tap.SendTapped(label));
                    foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>())
                        Add("link: " + span.Text, () => span.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(label));
                    return;
                case Button button:
                    Add("button: " + button.Text + Disabled(button.IsEnabled), () => Press(button), null, button.IsEnabled);
                    return;
                case ImageButton imageButton:
                    Add("image button: " + imageButton.Source + Disabled(imageButton.IsEnabled), () => Press(imageButton), null, imageButton.IsEnabled);
                    return;
                case Entry entry:
                    Add($"entry{Quote(entry.Placeholder)}: " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + Disabled(entry.IsEnabled),
                        null, Typing(entry, Entry.TextProperty), entry.IsEnabled && !entry.IsReadOnly, () => entry.SendCompleted());
                    return;
                case Editor editor:
                    Add($"editor{Quote(editor.Placeholder)}: {editor.Text}" + Disabled(editor.IsEnabled), null, Typing(editor, Editor.TextProperty), editor.IsEnabled && !editor.IsReadOnly, () => editor.SendCompleted());
                    return;
                case SearchBar search:
                    Add($"search{Quote(search.Placeholder)}: {search.Text}", null, Typing(search, SearchBar.TextProperty), search.IsEnabled, () => ((ISearchBarController)search).OnSearchButtonPressed());
                    return;
                case Switch toggle:
                    Add("switch: " + (toggle.IsToggled ? "on" : "off") + Disabled(toggle.IsEnabled), () => Set(toggle, Switch.IsToggledProperty, !toggle.IsToggled), null, toggle.IsEnabled);
                    return;
                case CheckBox check:
                    Add("checkbox: " + (check.IsChecked ? "on" : "off") + Disabled(check.IsEnabled), check.InputTransparent ? (Action)null : () => Set(check, CheckBox.IsCheckedProperty, !check.IsChecked), null, check.IsEnabled); // an input-transparent box leaves the tap to the view around it
                    return;
                case Picker picker:
                    Add($"picker{Quote(picker.Title)}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)")} [{string.Join(", ", picker.Items)}]",
                        null, Typing(picker, Picker.SelectedIndexProperty, text => Choose(picker.Items, text)), picker.IsEnabled);
                    return;
                case DatePicker date:
                    Add("date: " + date.Date.ToString("yyyy-MM-dd"), null, Typing(date, DatePicker.DateProperty, text => DateTime.Parse(text, CultureInfo.InvariantCulture)), date.IsEnabled);
                    return;
                case TimePicker time:
                    Add("time: " + time.Time.ToString(@"hh\:mm"), null, Typing(time, TimePicker.TimeProperty, text => TimeSpan.Parse(text, CultureInfo.InvariantCulture)), time.IsEnabled);
                    return;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning)
                        Add("busy");
                    return;
                case Image image:
                    if (tap != null || !inItem && image.Source != null)
                        Add("image: " + image.Source, tap == null ? (Action)null : () => tap.SendTapped(image));
                    return;
                case Xamarin.Forms.Maps.Map map:
                    // A phone draws map tiles here. This line gives only the centre of the visible
                    // region in degrees, to at most five decimals, or just "map" while that region
                    // is null.
                    Add("map" + (map.VisibleRegion == null ? "" : FormattableString.Invariant($": {map.VisibleRegion.Center.Latitude:0.0####}, {map.VisibleRegion.Center.Longitude:0.0####}")));
                    return;
                case WebView web:
                    // A phone would load and render the page and run its scripts. Here nothing is
                    // loaded, and the line reads only the source: its URL, or its HTML reduced to
                    // plain text by StripHtml.
                    Add("web: " + (web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? StripHtml(html.Html) : ""));
                    return;
                case ListView list:
                    WalkList(list);
                    return;
                case ItemsView items:
                    WalkItems(items);
                    return;
                case TableView table:
                    foreach (var section in table.Root ?? Enumerable.Empty<TableSection>())
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                            Add("section: " + section.Title);
                        foreach (var cell in section)
                            AddCell(cell, () => cellTapped.Invoke(cell, null));
                    }
                    return;
            }
            if (tap != null && element is View tapped)
                Add("tap: " + Gather(tapped), () => tap.SendTapped(tapped));
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child);
        }

        void WalkList(ListView list)
        {
            Walk(list.Header as View);
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    Add("group: " + Gather(group.HeaderContent));
                    if (group.HeaderContent is ViewCell header)
                        WalkInside(header.View);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        var cell = group[i];
                        AddCell(cell, () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    int index = i;
                    var cell = items[i];
                    AddCell(cell, () => list.NotifyRowTapped(index, cell));
                }
            }
            Walk(list.Footer as View);
        }

        void AddCell(Cell cell, Action tap)
        {
            if (!cell.IsEnabled)
                tap = null;
            switch (cell)
            {
                case SwitchCell switchCell:
                    Add($"switch: {switchCell.Text}: " + (switchCell.On ? "on" : "off"), () => switchCell.On = !switchCell.On, null, cell.IsEnabled);
                    return;
                case EntryCell entryCell:
                    Add($"entry {entryCell.Label}{Quote(entryCell.Placeholder)}: {entryCell.Text}", null, text => entryCell.Text = text, cell.IsEnabled, () => ((IEntryCellController)entryCell).SendCompleted());
                    return;
                case ViewCell viewCell:
                    Add("item: " + Gather(viewCell.View), tap);
                    WalkInside(viewCell.View);
                    return;
                default:
                    Add("item: " + Gather(cell), tap);
                    return;
            }
        }

        /// <summary>Inside a list item only what can be tapped or typed into is listed; the item line already reads its labels.</summary>
        void WalkInside(View view)
        {
            bool was = inItem;
            inItem = true;
            Walk(view);
            inItem = was;
        }

        void WalkItems(ItemsView items)
        {
            Walk(items is StructuredItemsView structured ? structured.Header as View : null);
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            bool grouped = items is GroupableItemsView groupable && groupable.IsGrouped;
            if (source.Count == 0)
            {
                if (items.EmptyView is View emptyView)
                    Walk(emptyView);
                else if (items.EmptyView != null)
                    Add("label: " + items.EmptyView);
            }
            foreach (var entry in source)
            {
                if (grouped)
                {
                    Add("group: " + Gather(ItemView(items, ((GroupableItemsView)items).GroupHeaderTemplate, entry)));
                    foreach (var item in (IEnumerable)entry)
                        AddItem(items, item);
                }
                else
                {
                    AddItem(items, entry);
                }
            }
            Walk(items is StructuredItemsView withFooter ? withFooter.Footer as View : null);
        }

        void AddItem(ItemsView items, object item)
        {
            var view = ItemView(items, items.ItemTemplate, item);
            var tap = view == null ? null : TapOf(view);
            Action select = null;
            if (items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                select = () =>
                {
                    if (selectable.SelectionMode == SelectionMode.Single)
                        selectable.SelectedItem = item;
                    else if (selectable.SelectedItems.Contains(item))
                        selectable.SelectedItems.Remove(item);
                    else
                        selectable.SelectedItems.Add(item);
                };
            Add("item: " + (view == null ? item?.ToString() : Gather(view)), select == null && tap == null ? (Action)null : () =>
            {
                select?.Invoke();
                tap?.SendTapped(view);
            });
            if (view != null)
                WalkInside(view);
        }

        /// <summary>The view a template makes for an item, with the item as its binding context, made once per list and item.</summary>
        static View ItemView(ItemsView items, DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, items);
            if (template == null || item == null)
                return null;
            var views = itemViews.GetOrCreateValue(items);
            var key = (template, item);
            if (!views.TryGetValue(key, out var view))
            {
                var content = template.CreateContent();
                view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    return null;
                view.Parent = items;
                view.BindingContext = item;
                views[key] = view;
            }
            return view;
        }
    }
}
