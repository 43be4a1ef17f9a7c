// Stands in for Android (the device and MAUI's Android platform): the screen, drawn as text, and what can be touched on it.
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using MapView = Microsoft.Maui.Controls.Maps.Map;

namespace WeltaTix.Host;

/// <summary>Something on the screen that can be touched or typed into; Number is what `tap N` names.</summary>
public sealed class Node
{
    public int Number;
    public Element Element;
    public List<string> Texts = new();
    public string Label;
    public Action Tap;
    public string Text => string.Join(" · ", Texts);
}

/// <summary>One drawing of the current page: its lines and its touchable nodes.</summary>
public sealed class Screen
{
    public readonly List<string> Lines = new();
    public readonly List<Node> Nodes = new();
    public Page Page { get; private set; }
    string lastText;
    int count;
    readonly HashSet<Element> highlighted = new();
    static readonly ConditionalWeakTable<ItemsView, Dictionary<(object, DataTemplate), View>> itemViews = new();

    public override string ToString() => string.Join(Environment.NewLine, Lines);

    public static Page CurrentPage()
    {
        var shell = Shell.Current;
        var window = Application.Current?.Windows.FirstOrDefault();
        var page = (shell?.Navigation ?? window?.Navigation)?.ModalStack.LastOrDefault() ?? shell?.CurrentPage ?? window?.Page;
        while (page is NavigationPage { CurrentPage: { } inner }) page = inner;
        return page;
    }

    public static Screen Draw()
    {
        var screen = new Screen();
        var shell = Shell.Current;
        if (shell is { FlyoutIsPresented: true })
        {
            screen.Lines.Add("== menu ==");
            if (shell.FlyoutContent is Element content) screen.Walk(content, 1, null);
            else foreach (var item in shell.Items.Where(i => i.FlyoutItemIsVisible))
                screen.Group(item, 1, null, [item.Title], () => shell.CurrentItem = item);
        }
        else
        {
            var page = screen.Page = CurrentPage();
            screen.Lines.Add(null);
            var titleTexts = new List<string>();
            if (page != null)
            {
                // the title bar: the title view (its texts are the title, its buttons can be tapped) and the toolbar items
                if ((Shell.GetTitleView(page) ?? NavigationPage.GetTitleView(page)) is { } titleView) screen.Walk(titleView, 1, titleTexts);
                foreach (var item in page.ToolbarItems)
                    screen.Group(item, 1, null, ["(toolbar) " + item.Text], ((IMenuItemController)item).Activate);
                screen.Walk(page, 1, null);
            }
            var title = !string.IsNullOrEmpty(page?.Title) ? page.Title : titleTexts.Count > 0 ? string.Join(" ", titleTexts) : Shell.Current?.Title;
            screen.Lines[0] = $"== {title} ==";
        }
        if (Device.PendingAlert is { } alert) screen.Lines.Add("[alert] " + Device.AlertText(alert) + "  (answer yes|no)");
        return screen;
    }

    void Add(string text, int depth, List<string> collect)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        text = text.Trim().ReplaceLineEndings(" ");
        lastText = text;
        if (collect != null) collect.Add(text);
        else Lines.Add(new string(' ', 2 * depth) + text);
    }

    /// <summary>A touchable thing (or a list item) on one line: its own texts and its descendants' texts.</summary>
    Node Group(Element e, int depth, Element content, IEnumerable<string> own, Action tap)
    {
        var node = new Node { Element = e, Tap = tap ?? TapAction(e) };
        if (node.Tap != null) node.Number = ++count;
        Nodes.Add(node);
        int line = Lines.Count;
        Lines.Add(null);
        foreach (var text in own.Select(Readable)) if (text != "") node.Texts.Add(text);
        if (content != null) Walk(content, depth + 1, node.Texts, content == e);
        if (node.Number == 0 && node.Texts.Count == 0)
        {
            Lines.RemoveAt(line); // a wrapper whose content drew itself
            for (int i = line; i < Lines.Count; i++) if (Lines[i].StartsWith("  ")) Lines[i] = Lines[i][2..];
            return node;
        }
        if (node.Texts.Count == 0) node.Texts.Add(Describe(e));
        if (e is VisualElement { IsEnabled: false }) node.Texts.Add("(disabled)");
        if (highlighted.Contains(e)) node.Texts.Add("(highlighted)");
        Lines[line] = new string(' ', 2 * depth) + (node.Number > 0 ? $"[{node.Number}] " : "- ") + node.Text;
        lastText = node.Text;
        return node;
    }

    /// <summary>An input: its kind, its name (placeholder, or the text before it) and its value.</summary>
    void Field(Element e, int depth, string kind, string name, string value, Action tap = null)
    {
        var node = new Node { Element = e, Number = ++count, Label = lastText, Tap = tap };
        node.Texts.AddRange(new[] { name, e.AutomationId, e.StyleId }.Where(n => !string.IsNullOrWhiteSpace(n)));
        Nodes.Add(node);
        Lines.Add(new string(' ', 2 * depth) + $"[{node.Number}] {kind} \"{(string.IsNullOrWhiteSpace(name) ? lastText : name)}\" = {value}");
    }

    /// <summary>The action of a tap gesture on the element itself.</summary>
    static Action TapAction(Element e)
    {
        if (e is not View view) return null;
        // Only the first TapGestureRecognizer is used, and its NumberOfTapsRequired is not looked
        // at, so one tap here fires a recognizer that on a phone would need a double tap; other
        // gesture recognizers (swipe, pan, pointer) give no action at all.
        var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        if (tap == null) return null;
        var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);
        return () => send.Invoke(tap, [view, null]);
    }

    static Color Colour(VisualElement e) => (e.Background as SolidColorBrush)?.Color ?? e.BackgroundColor;

    /// <summary>Visible, with every parent visible.</summary>
    static bool Shown(Element e) => e == null || (e is not VisualElement { IsVisible: false } && Shown(e.Parent));

    static IEnumerable<Element> Children(Element e) =>
        e is IVisualTreeElement v ? v.GetVisualChildren().OfType<Element>() : [];

    /// <summary>Text without icon-font glyphs (private use characters), which mean nothing on a console.</summary>
    static string Readable(string text) =>
        text == null ? "" : new string(text.Where(c => c is < '\uE000' or > '\uF8FF').ToArray()).Trim();

    static string Describe(Element e)
    {
        var name = SemanticProperties.GetDescription(e) ?? AutomationProperties.GetName(e) ?? e.AutomationId ?? e.StyleId;
        if (!string.IsNullOrEmpty(name)) return $"({name})";
        var image = e as Image ?? (e as IVisualTreeElement)?.GetVisualTreeDescendants().OfType<Image>().FirstOrDefault(Shown);
        var source = (e as ImageButton)?.Source ?? image?.Source;
        return source switch
        {
            FileImageSource f => $"({Path.GetFileNameWithoutExtension(f.File)})",
            FontImageSource => "(icon)",
            _ => $"({e.GetType().Name})",
        };
    }

    /// <summary>Draws an element and what is in it; a touchable one (unless it is the group being drawn) becomes a group.</summary>
    void Walk(Element e, int depth, List<string> collect, bool inside = false)
    {
        // Only IsVisible is checked (here and in Shown). Nothing is clipped, scrolled off or
        // covered, so unlike a phone's screen every visible element of the page is drawn and can
        // be tapped, whatever the 411 by 891 frame would show.
        if (e is VisualElement { IsVisible: false }) return;
        if (!inside && e is not (Button or ImageButton or Microsoft.Maui.Controls.Page) && TapAction(e) != null)
        {
            Group(e, depth, e, [], null);
            return;
        }
        switch (e)
        {
            case Label label:
                var text = Readable(label.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : label.Text);
                if (text == "" && !string.IsNullOrWhiteSpace(label.Text ?? label.FormattedText?.ToString())) text = Describe(label);
                Add(text, depth, collect);
                return;
            case ContentPage page:
                if (page.Content != null) Walk(page.Content, depth, collect);
                return;
            case Button button:
                Group(button, depth, null, [button.Text], button.IsEnabled ? button.SendClicked : () => { });
                return;
            case ImageButton button:
                Group(button, depth, null, [], button.IsEnabled ? button.SendClicked : () => { });
                return;
            case SearchBar bar:
                Field(bar, depth, "search", bar.Placeholder, $"\"{bar.Text}\"");
                return;
            case InputView input when input is Entry or Editor:
                Field(input, depth, input is Entry ? "entry" : "editor", input.Placeholder, $"\"{input.Text}\"");
                return;
            case Switch sw:
                Field(sw, depth, "switch", null, sw.IsToggled ? "on" : "off", () => sw.IsToggled = !sw.IsToggled);
                return;
            case RadioButton radio:
                Field(radio, depth, "radio", radio.Content?.ToString(), radio.IsChecked ? "(o)" : "( )", () => radio.IsChecked = true);
                return;
            case CheckBox box:
                Field(box, depth, "checkbox", null, box.IsChecked ? "[x]" : "[ ]", () => box.IsChecked = !box.IsChecked);
                return;
            case TimePicker time:
                Field(time, depth, "time", null, time.Time?.ToString(@"hh\:mm") ?? "--:--");
                return;
            case DatePicker date:
                Field(date, depth, "date", null, date.Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                return;
            case Picker picker:
                Field(picker, depth, "picker", picker.Title, $"{picker.SelectedItem}");
                return;
            case MapView map:
                var lines = map.MapElements.GroupBy(m => m.StrokeColor?.ToArgbHex() ?? "none").Select(g => $"{g.Count()} {g.Key}");
                Add($"(map at {map.VisibleRegion}; lines: {string.Join(", ", lines)})", depth, collect);
                foreach (var pin in map.Pins) Group(pin, depth + 1, null, ["pin " + pin.Label, pin.Address], () => pin.SendMarkerClick());
                return;
            case ActivityIndicator { IsRunning: true }:
                Add("(loading)", depth, collect);
                return;
            case Image { Source: StreamImageSource }:
                Add("(photo)", depth, collect);
                return;
            case Image image when SemanticProperties.GetDescription(image) is { Length: > 0 } description:
                Add($"({(image.Source as FileImageSource)?.File ?? "image"}: {description})", depth, collect);
                return;
            case Image { Source: UriImageSource { Uri: { } uri } }:
                Add($"(image {Path.GetFileName(uri.AbsolutePath)})", depth, collect);
                return;
            case ItemsView items:
                Items(items, depth, collect);
                return;
            case SwipeView swipe:
                var swipeItems = swipe.RightItems.Concat(swipe.LeftItems).OfType<SwipeItem>().ToList();
                Group(swipe, depth, swipe.Content, [], null);
                if (swipeItems.Count > 0) Add("(swipe: " + string.Join(", ", swipeItems.Select(i => i.Text)) + ")", depth + 1, null);
                return;
        }
        bool bindable = e is Layout && BindableLayout.GetItemsSource(e) != null;
        // touchable siblings told apart only by their colour (chips such as weekdays): the coloured ones are highlighted
        var chips = Children(e).OfType<VisualElement>().Where(c => c is not (Button or ImageButton) && TapAction(c) != null
            && ((IVisualTreeElement)c).GetVisualTreeDescendants().OfType<Label>().All(l => l.Text?.Length is null or < 12)).ToList();
        if (chips.Count > 2 && chips.Select(Colour).Distinct().Count() > 1) highlighted.UnionWith(chips.Where(c => Colour(c) is { Alpha: > 0 }));
        foreach (var child in Children(e))
        {
            if (bindable && collect == null && child is VisualElement { IsVisible: true }) Group(child, depth, child, [], null);
            else Walk(child, depth, collect);
        }
    }

    /// <summary>List items: no handler realises them here, so each is built from its template with the item as BindingContext.</summary>
    void Items(ItemsView view, int depth, List<string> collect)
    {
        if (view is StructuredItemsView { Header: { } header }) Extra(view, header, depth);
        var list = view.ItemsSource?.Cast<object>().ToList() ?? [];
        if (list.Count == 0 && view.EmptyView != null) Extra(view, view.EmptyView, depth);
        var cache = itemViews.GetOrCreateValue(view);
        var used = new HashSet<(object, DataTemplate)>();
        var selectable = view as SelectableItemsView;
        foreach (var item in list)
        {
            var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
            Action select = selectable is { SelectionMode: not SelectionMode.None } ? () => Select(selectable, item) : null;
            if (template == null)
            {
                Group(view, depth + 1, null, [item?.ToString()], select);
                continue;
            }
            var key = (item, template);
            used.Add(key);
            // Unlike a phone's list, which creates views only for the rows in view and reuses them
            // while scrolling, every item gets its own view. That view is kept per item and
            // template across drawings, so state set on it (a toggled switch, typed text) lasts
            // until the item leaves ItemsSource.
            if (!cache.TryGetValue(key, out var itemView))
            {
                var content = template.CreateContent();
                itemView = content as View ?? (content as ViewCell)?.View;
                if (itemView == null) continue;
                itemView.Parent = view;
                itemView.BindingContext = item;
                cache[key] = itemView;
            }
            if (!itemView.IsVisible) continue;
            Group(itemView, depth + 1, itemView, [], select);
        }
        foreach (var stale in cache.Keys.Where(k => !used.Contains(k)).ToList()) cache.Remove(stale);
        if (view is StructuredItemsView { Footer: { } footer }) Extra(view, footer, depth);
    }

    void Extra(ItemsView view, object extra, int depth)
    {
        if (extra is View v)
        {
            if (v.Parent == null) v.Parent = view;
            Walk(v, depth + 1, null);
        }
        else Add(extra.ToString(), depth + 1, null);
    }

    static void Select(SelectableItemsView view, object item)
    {
        if (view.SelectionMode == SelectionMode.Single) view.SelectedItem = item;
        else if (!view.SelectedItems.Remove(item)) view.SelectedItems.Add(item);
    }
}
