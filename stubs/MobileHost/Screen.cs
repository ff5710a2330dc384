// Stands in for the phone's display: prints the visible screen of the app as text and numbers every
// element that takes a tap or text, so that the commands of Program.cs can refer to it. A map it shows
// gets what the map renderer gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using CalneZa.View;
using FastTrack_Mobile.View.Base;
using Xamarin.Forms;

namespace MobileHost
{
    /// <summary>One numbered element; Tap is null when the element takes no tap.</summary>
    public record Item(Element Element, Action Tap);

    public class Screen
    {
        private static readonly PropertyInfo HeaderOptions =
            typeof(DSNavigationView).GetProperty("HeaderOptions", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly StringBuilder text = new StringBuilder();
        private DSNavigationView top;

        public List<Item> Items { get; } = new List<Item>();

        public override string ToString() => text.ToString();

        public static Screen Of(DSNavigationPage page)
        {
            var screen = new Screen { top = page.Container.TopView };
            var modal = page.ModalView;
            screen.Line($"=== {(modal ?? screen.top)?.Title} ===");
            if (modal != null)
            {
                screen.Walk(modal, true);
                return screen;
            }
            // The page's header bar: left item, title label (printed above), options button.
            var header = ((page.Content as Grid)?.Children.FirstOrDefault() as StackLayout)?.Children.FirstOrDefault() as StackLayout;
            foreach (var child in header?.Children.Where(x => !(x is Label)) ?? Enumerable.Empty<Xamarin.Forms.View>())
                screen.Walk(child, true);
            if (page.HeaderView != null)
                screen.Walk(page.HeaderView, true);
            if (screen.top != null)
                screen.Walk(screen.top, true);
            return screen;
        }

        private void Line(string line) => text.AppendLine(line);

        private int Number(Element element, Action tap)
        {
            Items.Add(new Item(element, tap));
            return Items.Count;
        }

        private static bool Visible(Element element) => !(element is VisualElement v) || v.IsVisible;

        public static TapGestureRecognizer TapOf(Element element) =>
            (element as Xamarin.Forms.View)?.GestureRecognizers.OfType<TapGestureRecognizer>()
                .OrderBy(g => g.NumberOfTapsRequired == 1 ? 0 : 1).FirstOrDefault();

        private static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text ?? "";

        private static IEnumerable<Element> Children(Element element) => ((IElementController)element).LogicalChildren.ToList();

        /// <summary>The texts of the visible labels (and text cells) under the element, in tree order.</summary>
        private static IEnumerable<string> Texts(Element element)
        {
            if (element == null || !Visible(element))
                yield break;
            if (element is Label label)
            {
                if (LabelText(label) != "")
                    yield return LabelText(label);
                yield break;
            }
            if (element is TextCell cell)
            {
                foreach (var s in new[] { cell.Text, cell.Detail }.Where(s => !string.IsNullOrEmpty(s)))
                    yield return s;
                yield break;
            }
            var children = element is ViewCell viewCell ? new Element[] { viewCell.View } : Children(element);
            foreach (var child in children)
                foreach (var s in Texts(child))
                    yield return s;
        }

        private static string Row(Element element) => string.Join(" · ", Texts(element));

        private static string ImageName(ImageSource source) => source switch
        {
            null => "",
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            _ => "bild"
        };

        /// <summary>
        /// Prints the element and what it holds. Labels are printed only with labels true; inside a
        /// numbered row they are part of the row's line already.
        /// </summary>
        private void Walk(Element element, bool labels)
        {
            if (element == null || !Visible(element))
                return;
            switch (element)
            {
                case Label label:
                    if (TapOf(label) is TapGestureRecognizer labelTap)
                        Line($"[{Number(label, () => labelTap.SendTapped(label))}] {LabelText(label)}");
                    else if (labels && LabelText(label) != "")
                        Line(LabelText(label));
                    return;
                case Entry entry:
                    var shown = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "•••" : entry.Text;
                    var hint = string.IsNullOrEmpty(entry.Text) && !string.IsNullOrEmpty(entry.Placeholder) ? $" ({entry.Placeholder})" : "";
                    Line($"[{Number(entry, null)}] «{shown}»{hint}");
                    return;
                case Editor editor:
                    Line($"[{Number(editor, null)}] «{editor.Text}»");
                    return;
                case Button button:
                    var options = button.Text == "⋮" && top != null && HeaderOptions?.GetValue(top) is IEnumerable<DSOptionItem> items
                        ? " Optionen: " + string.Join(" | ", items.Select(x => x.Title))
                        : "";
                    // A tap here raises only Clicked and the command, while a touch on a phone's
                    // button also raises Pressed and Released first.
                    Line($"[{Number(button, button.IsEnabled ? button.SendClicked : null)}] {button.Text}{options}{(button.IsEnabled ? "" : " (inaktiv)")}");
                    return;
                case ImageButton imageButton:
                    Line($"[{Number(imageButton, imageButton.IsEnabled ? imageButton.SendClicked : null)}] <{ImageName(imageButton.Source)}>{(imageButton.IsEnabled ? "" : " (inaktiv)")}");
                    return;
                case Switch toggle:
                    Line($"[{Number(toggle, toggle.IsEnabled ? () => toggle.IsToggled = !toggle.IsToggled : null)}] Schalter {(toggle.IsToggled ? "an" : "aus")}");
                    return;
                case CheckBox checkBox:
                    // A CheckBox is printed with no number, so no command can toggle it, while a
                    // tap on a phone's checkbox flips IsChecked.
                    Line(checkBox.IsChecked ? "(x)" : "( )");
                    return;
                case MapsUIView map:
                    // The map renderer's part when a map is first shown: the view's navigation goes to
                    // the native map's navigator, and the map goes to its Home once.
                    if (map.NavigateToAction == null)
                    {
                        map.NavigateToAction = map.NativeMap.Navigator.NavigateTo;
                        map.NativeMap.Home?.Invoke(map.NativeMap.Navigator);
                    }
                    var circles = (map.Circles?.OfType<MapCircle>() ?? Enumerable.Empty<MapCircle>())
                        .Select(c => FormattableString.Invariant($" {c.Latitude},{c.Longitude} r={c.Radius}"));
                    var centre = map.NativeMap.Center == null ? null : Mapsui.Projection.SphericalMercator.ToLonLat(map.NativeMap.Center.X, map.NativeMap.Center.Y);
                    var middle = centre == null ? "" : FormattableString.Invariant($" Mitte {Math.Round(centre.Y, 6)},{Math.Round(centre.X, 6)}");
                    Line($"[{Number(map, null)}] KARTE{middle}{string.Concat(circles)}");
                    return;
                case ListView list:
                    WalkList(list, labels);
                    return;
                case DSTableView table:
                    var rows = ((table.Content as ScrollView)?.Content as Layout<Xamarin.Forms.View>)?.Children ?? new List<Xamarin.Forms.View>();
                    foreach (var row in rows.Where(Visible))
                    {
                        if (TapOf(row) != null)
                            Walk(row, labels);
                        else
                        {
                            Line("## " + Row(row));
                            foreach (var child in Children(row))
                                Walk(child, false);
                        }
                    }
                    return;
            }
            if (TapOf(element) is TapGestureRecognizer tap)
            {
                var view = (Xamarin.Forms.View)element;
                Line($"[{Number(view, () => tap.SendTapped(view))}] {Row(view)}");
                labels = false;
            }
            foreach (var child in Children(element))
                Walk(child, labels);
        }

        private void WalkList(ListView list, bool labels)
        {
            var controller = (IListViewController)list;
            Walk(controller.HeaderElement, labels);
            var cells = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    var group = ((ITemplatedItemsList<Cell>)cells).GetGroup(g);
                    Line("## " + Row(group.HeaderContent));
                    for (int i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        var cell = group[i];
                        Cell(cell, () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    int index = i;
                    var cell = cells[i];
                    Cell(cell, () => list.NotifyRowTapped(index, cell));
                }
            }
            Walk(controller.FooterElement, labels);
        }

        private void Cell(Cell cell, Action tap)
        {
            Line($"[{Number(cell, cell.IsEnabled ? tap : null)}] {Row(cell)}");
            if (cell is ViewCell viewCell)
                Walk(viewCell.View, false);
        }
    }
}
