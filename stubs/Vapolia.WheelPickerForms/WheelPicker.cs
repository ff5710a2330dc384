// Stands in for Vapolia.WheelPickerForms.WheelPicker: the licence-gated wheel picker view. Without a valid licence
// it shows a notice instead of wheels and reports no selection.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Vapolia.WheelPickerCore;
using Xamarin.Forms;

namespace Vapolia.WheelPickerForms
{
    public class WheelPicker : ContentView
    {
        public const string UnlicensedNotice = "WheelPicker: keine gültige Lizenz";

        public static readonly BindableProperty ItemsSourceMultiProperty = BindableProperty.Create(
            nameof(ItemsSourceMulti), typeof(IEnumerable), typeof(WheelPicker),
            propertyChanged: (b, o, n) => ((WheelPicker)b).Refresh());

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(WheelPicker));

        private IList<int> selectedItemsIndex = new List<int>();

        public WheelPicker()
        {
            WheelDefinitions.CollectionChanged += (s, e) => Refresh();
            Refresh();
        }

        /// <summary>One item list per wheel.</summary>
        public IEnumerable ItemsSourceMulti
        {
            get => (IEnumerable)GetValue(ItemsSourceMultiProperty);
            set => SetValue(ItemsSourceMultiProperty, value);
        }

        /// <summary>Executed with (wheelIndex, itemIndex, all selected indexes) when a wheel changes.</summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ObservableCollection<WheelDefinition> WheelDefinitions { get; } = new ObservableCollection<WheelDefinition>();

        public IList<int> SelectedItemsIndex
        {
            get => selectedItemsIndex;
            set
            {
                selectedItemsIndex = value ?? new List<int>();
                Refresh();
            }
        }

        /// <summary>Turns a wheel to an item. Without a valid licence nothing turns and no selection is reported.</summary>
        public bool SelectItem(int wheelIndex, int itemIndex)
        {
            var wheels = Wheels();
            if (!Config.IsLicensed || wheelIndex < 0 || wheelIndex >= wheels.Count
                || itemIndex < 0 || itemIndex >= wheels[wheelIndex].Count)
                return false;

            var indexes = new List<int>(selectedItemsIndex);
            while (indexes.Count < wheels.Count)
                indexes.Add(0);
            indexes[wheelIndex] = itemIndex;
            SelectedItemsIndex = indexes;

            (int, int, IList<int>) change = (wheelIndex, itemIndex, indexes);
            if (Command?.CanExecute(change) == true)
                Command.Execute(change);
            return true;
        }

        private List<List<object>> Wheels()
            => ItemsSourceMulti?.Cast<IEnumerable>().Select(w => w.Cast<object>().ToList()).ToList() ?? new List<List<object>>();

        private void Refresh()
        {
            if (!Config.IsLicensed)
            {
                Content = new Label { Text = UnlicensedNotice, HorizontalTextAlignment = TextAlignment.Center };
                return;
            }

            // Licensed: one column per wheel showing its selected item.
            var wheels = Wheels();
            // Unlike the real picker, these are plain labels rather than wheels. Nothing scrolls,
            // so the selection changes only through SelectItem or SelectedItemsIndex.
            var grid = new Grid();
            for (int i = 0; i < wheels.Count; i++)
            {
                var definition = i < WheelDefinitions.Count ? WheelDefinitions[i] : new WheelDefinition();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = definition.Width });
                int selected = i < selectedItemsIndex.Count ? selectedItemsIndex[i] : 0;
                var text = selected >= 0 && selected < wheels[i].Count ? wheels[i][selected]?.ToString() : null;
                grid.Children.Add(new Label { Text = text, HorizontalTextAlignment = TextAlignment.Center }, i, 0);
            }
            Content = grid;
        }
    }
}
