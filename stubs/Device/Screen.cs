// Stands in for the Android device: its display, printed as text (top page, labels, entries, buttons, toolbar, lists, dialogs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evtetro.WMS.Desktop;
using Xamarin.Forms;

namespace Device
{
    // One thing on the screen: its printed line and, when it can be touched, what a touch does.
    class Item
    {
        /// <summary>
        /// Prints the top page as text instead of drawing it. Render walks the shown page's content
        /// and toolbar into Items, each item with its names and, if it can be touched, a tap
        /// action, and then lists loading, progress and open dialogs. Find matches a command's text
        /// only against the Items of the last Render, so Render must run before Find. Size, layout
        /// and scrolling play no part, so a page's content is listed whole, not just what would fit
        /// on a device's screen.
        /// </summary>
        public string Line;
        public string[] Names = new string[0];
        public Action Tap;
        public Entry Entry;
    }

    static class Screen
    {
        public static List<Item> Items = new List<Item>();
        public static ListView List;
        public static List<object> Rows = new List<object>();

        public static Page Top()
        {
            var app = Application.Current;
            if (app?.MainPage == null)
                return null;
            var modals = app.MainPage.Navigation.ModalStack;
            return Leaf(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage);
        }

        static Page Leaf(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation: return navigation.CurrentPage == null ? page : Leaf(navigation.CurrentPage);
                case FlyoutPage flyout: return Leaf(flyout.Detail);
                case TabbedPage tabbed: return tabbed.CurrentPage == null ? page : Leaf(tabbed.CurrentPage);
                default: return page;
            }
        }

        public static string Render()
        {
            var page = Top();
            Items = new List<Item>();
            List = null;
            Rows = new List<object>();
            var text = new StringBuilder();
            // An application clears its title when its toolbar is full; its key is shown then.
            var title = page == null ? "(no page)" : page.Title;
            if (string.IsNullOrEmpty(title) && page is EvtetroApplication application)
                title = "(" + application.Key + ")";
            text.AppendLine("== " + title);
            if (page is ContentPage content && content.Content != null)
                Walk(content.Content, Items);
            if (page != null)
            {
                // Only enabled items with text are listed, while Android's toolbar also shows
                // icon-only items and shows disabled ones greyed out; such items here cannot be
                // found or tapped.
                var tools = page.ToolbarItems.Where(t => t.IsEnabled && !string.IsNullOrEmpty(t.Text)).ToList();
                if (tools.Count > 0)
                {
                    Items.Add(new Item
                    {
                        Line = "toolbar: " + string.Join(" ", tools.Select(t => "{" + OneLine(t.Text) + "}")),
                    });
                    foreach (var tool in tools)
                        Items.Add(new Item { Names = new[] { OneLine(tool.Text), tool.Text }, Tap = () => ((IMenuItemController)tool).Activate() });
                }
            }
            foreach (var item in Items.Where(i => i.Line != null))
                text.AppendLine("  " + item.Line);
            if (Dialogs.Loading != null)
                text.AppendLine("  (busy: " + OneLine(Dialogs.Loading) + ")");
            foreach (var progress in Dialogs.Progress)
                text.AppendLine("  (progress: " + OneLine(progress.Title) + " " + progress.PercentComplete + "%)");
            lock (Dialogs.Notes)
            {
                foreach (var note in Dialogs.Notes)
                    text.AppendLine("  (" + OneLine(note) + ")");
                Dialogs.Notes.Clear();
            }
            foreach (var dialog in Dialogs.Open)
            {
                var line = "** " + dialog.Kind + ": " + OneLine(dialog.Title);
                if (!string.IsNullOrEmpty(dialog.Message))
                    line += " - " + OneLine(dialog.Message);
                line += string.Concat(dialog.Buttons.Where(b => b != null).Select(b => " [" + OneLine(b) + "]"));
                text.AppendLine("  " + line);
                for (int i = 0; i < dialog.Rows.Count; i++)
                    text.AppendLine("     " + (i + 1) + ". " + OneLine(dialog.Rows[i]));
            }
            return text.ToString();
        }

        static string OneLine(string text) => System.Text.RegularExpressions.Regex.Replace(text ?? "", @"\s+", " ").Trim();

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static void SendTap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
        }

        static void Walk(Element element, List<Item> items)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case InputPanel panel:
                    AddPanel(panel, items);
                    // The picture button beside the field's label (its Camera action), by its image's name.
                    Walk(panel.PromptIcon, items);
                    return;
                case EvtetroImageButton button:
                    {
                        var image = Descendants(button).OfType<Image>().FirstOrDefault(Tappable);
                        var name = OneLine(button.Text);
                        var badge = button.BadgeText > 0 ? " (" + button.BadgeText + ")" : "";
                        items.Add(new Item
                        {
                            Line = "<" + name + ">" + badge + (button.IsEnabled ? "" : " (off)"),
                            Names = new[] { name },
                            Tap = image == null || !button.IsEnabled ? null : (Action)(() => SendTap(image)),
                        });
                        return;
                    }
                case Label label:
                    {
                        var text = OneLine(label.Text ?? label.FormattedText?.ToString());
                        if (text.Length == 0)
                            return;
                        bool tap = Tappable(label);
                        items.Add(new Item
                        {
                            Line = tap ? "<" + text + ">" : text,
                            Names = new[] { text },
                            Tap = tap ? (Action)(() => SendTap(label)) : null,
                        });
                        return;
                    }
                case Entry entry:
                    AddEntry(entry, entry.Placeholder, items);
                    return;
                case Editor editor:
                    items.Add(new Item { Line = "[" + OneLine(editor.Placeholder) + ": " + OneLine(editor.Text) + "]" + (editor.IsFocused ? "*" : "") });
                    return;
                case SearchBar search:
                    items.Add(new Item
                    {
                        Line = "[" + OneLine(search.Placeholder ?? "Search") + ": " + OneLine(search.Text) + "]" + (search.IsFocused ? "*" : ""),
                        Names = new[] { search.Placeholder ?? "Search" },
                        Tap = () => Platform.RequestFocus(search),
                    });
                    return;
                case Button button:
                    {
                        var name = OneLine(button.Text);
                        if (name.Length == 0)
                            name = FileName(button.ImageSource);
                        if (name.Length == 0)
                            return;
                        items.Add(new Item
                        {
                            Line = "<" + name + ">" + (button.IsEnabled ? "" : " (off)"),
                            Names = new[] { name },
                            Tap = button.IsEnabled ? (Action)(() => ((IButtonController)button).SendClicked()) : null,
                        });
                        return;
                    }
                case Switch toggle:
                    // A tap flips the switch even when it is disabled, unlike Android, where a
                    // disabled switch takes no touch.
                    items.Add(new Item { Line = "(switch " + (toggle.IsToggled ? "on" : "off") + ")", Names = new[] { "switch" }, Tap = () => toggle.IsToggled = !toggle.IsToggled });
                    return;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning)
                        items.Add(new Item { Line = "(working)" });
                    return;
                case Image image:
                    {
                        // A picture from the web loads as the image renderer loads it, and shows by its file name.
                        if (image.Source is UriImageSource picture && picture.Uri != null)
                        {
                            if (!loaded.TryGetValue(picture, out _))
                            {
                                loaded.Add(picture, null);
                                // The picture's bytes are fetched and then dropped, never decoded
                                // or drawn; each source is fetched once for as long as it is
                                // alive.
                                picture.GetStreamAsync().ContinueWith(t => { if (t.Exception == null) t.Result?.Dispose(); });
                            }
                            items.Add(new Item { Line = "(picture " + Path.GetFileName(picture.Uri.AbsolutePath) + ")", Names = new[] { "picture" }, Tap = Tappable(image) ? (Action)(() => SendTap(image)) : null });
                            return;
                        }
                        bool tap = Tappable(image);
                        bool toolbarImage = image.Parent is StackLayout stack && stack.Orientation == StackOrientation.Horizontal;
                        if (!tap && !toolbarImage)
                            return;
                        var name = ActionName(image);
                        if (name.Length == 0)
                            return;
                        items.Add(new Item
                        {
                            Line = "<" + name + ">" + (tap && image.IsEnabled ? "" : " (off)"),
                            Names = new[] { name },
                            Tap = tap && image.IsEnabled ? (Action)(() => SendTap(image)) : null,
                        });
                        return;
                    }
                case ListView list:
                    AddList(list, items);
                    return;
                case View view when view is Layout && Tappable(view) && !Descendants(view).Any(d => d is InputPanel || d is InputView || d is Button || d is ListView || d is Layout && Tappable((View)d)):
                    {
                        var name = Descendants(view).OfType<Label>().Select(l => OneLine(l.Text)).FirstOrDefault(t => t.Length > 0) ?? "";
                        if (name.Length == 0)
                            break;
                        items.Add(new Item { Line = "<" + name + ">", Names = new[] { name }, Tap = () => SendTap(view) });
                        return;
                    }
            }
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is Grid)
                children = children.OfType<View>().OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
            foreach (var child in children.ToList())
                Walk(child, items);
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var below in Descendants(child))
                    yield return below;
            }
        }

        static void AddPanel(InputPanel panel, List<Item> items)
        {
            var name = OneLine(panel.Label);
            if (name.Length == 0)
                name = panel.Name ?? "";
            if (panel.HasSwitch)
            {
                items.Add(new Item
                {
                    Line = "[" + name + ": " + (panel.IsSwitched ? "on" : "off") + "]" + (panel.IsEnabled ? "" : " (off)"),
                    Names = new[] { name, panel.Name },
                    Tap = () => panel.IsSwitched = !panel.IsSwitched,
                });
                return;
            }
            var entry = panel.TextField;
            var line = "[" + name + ": " + OneLine(entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text) + "]";
            if (entry.IsFocused)
                line += "*";
            if (!panel.IsEnabled || !entry.IsEnabled)
                line += " (off)";
            // A disabled panel takes no touches, as on Android.
            items.Add(new Item { Line = line, Names = new[] { name, panel.Name }, Entry = entry, Tap = !panel.IsEnabled || !entry.IsEnabled ? null : (Action)(() => Platform.RequestFocus(entry)) });
        }

        static void AddEntry(Entry entry, string name, List<Item> items)
        {
            name = OneLine(name);
            var line = "[" + name + ": " + OneLine(entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text) + "]";
            if (entry.IsFocused)
                line += "*";
            if (!entry.IsEnabled)
                line += " (off)";
            // An entry with no label (a chat's message box) is tapped as "entry".
            items.Add(new Item { Line = line, Names = new[] { name == "" ? "entry" : name }, Entry = entry, Tap = () => Platform.RequestFocus(entry) });
        }

        // The rows a list shows, numbered for pick; each row is the texts its cell shows.
        static void AddList(ListView list, List<Item> items)
        {
            var source = list.ItemsSource as IEnumerable;
            if (source == null)
                return;
            List = list;
            Rows = source.Cast<object>().ToList();
            // Every row is printed at once, with no scrolling, whereas Android's list builds cells
            // only for the rows that fit on screen.
            for (int i = 0; i < Rows.Count; i++)
                items.Add(new Item { Line = (i + 1) + ". " + RowText(list, Rows[i]) });
            // A row's cell appears when it is first shown, as the list's renderer reports it.
            var shown = shownRows.GetOrCreateValue(list);
            // Each non-null row raises ItemAppearing once per list, through a plain TextCell
            // carrying it, and never again; Android's list reports a row each time its cell is
            // built as the list scrolls.
            foreach (var row in Rows.Where(r => r != null && shown.Add(r)).ToList())
                list.SendCellAppearing(new TextCell { BindingContext = row });
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<UriImageSource, object> loaded = new System.Runtime.CompilerServices.ConditionalWeakTable<UriImageSource, object>();

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ListView, HashSet<object>> shownRows = new System.Runtime.CompilerServices.ConditionalWeakTable<ListView, HashSet<object>>();

        static string RowText(ListView list, object row)
        {
            var template = list.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(row, list);
            if (template == null)
                return OneLine(row?.ToString());
            var cell = template.CreateContent() as Cell;
            if (cell == null)
                return OneLine(row?.ToString());
            cell.BindingContext = row;
            switch (cell)
            {
                case TextCell textCell:
                    return string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)).Select(OneLine));
                case ViewCell viewCell when viewCell.View != null:
                    var cellItems = new List<Item>();
                    Walk(viewCell.View, cellItems);
                    return string.Join(" | ", cellItems.Where(c => c.Line != null).Select(c => c.Line));
                default:
                    return OneLine(row?.ToString());
            }
        }

        // A toolbar image is named by the action it stands for, else by its picture's file name.
        static string ActionName(Image image)
        {
            var app = DesktopClient.CurrentApplication;
            if (app != null)
            {
                var actions = (app.Actions ?? new List<FieldAction>()).Concat(app.CurrentField?.Actions ?? new List<FieldAction>());
                var action = actions.FirstOrDefault(a => a?.Background != null && a.Background.Source == image.Source);
                if (action != null)
                    return action.Name;
            }
            var name = FileName(image.Source);
            if (name.EndsWith("_disabled", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - "_disabled".Length);
            return name.Length == 0 ? name : char.ToUpperInvariant(name[0]) + name.Substring(1);
        }

        static string FileName(ImageSource source) => source is FileImageSource file && !string.IsNullOrEmpty(file.File) ? Path.GetFileNameWithoutExtension(file.File) : "";

        // The first touchable thing whose name is the text (ignoring case), else the first whose name contains it.
        public static Item Find(string text)
        {
            var tappable = Items.Where(i => i.Tap != null).ToList();
            return tappable.FirstOrDefault(i => i.Names.Any(n => string.Equals(n?.Trim(), text, StringComparison.OrdinalIgnoreCase)))
                ?? tappable.FirstOrDefault(i => i.Names.Any(n => n != null && n.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }
}
