/*
 * Lays out rows in a vertical StackLayout inside a ScrollView, with no recycling. Every change of
 * source, template or height clears the stack and creates all rows again. ItemsSourceChanged moves
 * the CollectionChanged subscription from the old source to the new one, so only the current
 * collection triggers rebuilds. Each row wraps the template's content in a ContentView whose
 * BindingContext is the item, and the row's tap handler captures that item.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace CalneZa.View
{
	/// <summary>
	/// A list that creates one row per item from ItemTemplate. When a GroupHeaderTemplate is set,
	/// every item of ItemsSource is a group: a header row from that template followed by a row
	/// for each of the group's items. Tapping a row runs ItemClickCommand with its item; group
	/// headers take no taps. The rows are rebuilt whenever the source collection changes.
	/// </summary>
	public class DSTableView : ContentView
	{
		/// <summary>
		/// Unlike the other properties, its change handler also rewires collection notifications
		/// before rebuilding.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
			nameof(ItemsSource), typeof(IEnumerable), typeof(DSTableView), null, propertyChanged: ItemsSourceChanged);

		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
			nameof(ItemTemplate), typeof(DataTemplate), typeof(DSTableView), null, propertyChanged: RebuildOnChange);

		public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(
			nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(DSTableView), null, propertyChanged: RebuildOnChange);

		/// <summary>
		/// Has no change handler: tap handlers read the current command at tap time, so replacing
		/// it needs no rebuild.
		/// </summary>
		public static readonly BindableProperty ItemClickCommandProperty = BindableProperty.Create(
			nameof(ItemClickCommand), typeof(ICommand), typeof(DSTableView), null);

		/// <summary>
		/// The default of -1, or any value not above zero, leaves HeightRequest unset, so rows size
		/// to their content.
		/// </summary>
		public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(
			nameof(ItemHeight), typeof(double), typeof(DSTableView), -1.0, propertyChanged: RebuildOnChange);

		public static readonly BindableProperty GroupHeaderHeightProperty = BindableProperty.Create(
			nameof(GroupHeaderHeight), typeof(double), typeof(DSTableView), -1.0, propertyChanged: RebuildOnChange);

		private readonly StackLayout rows = new StackLayout { Spacing = 0 };

		public DSTableView()
		{
			Content = new ScrollView { Content = rows };
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		public DataTemplate GroupHeaderTemplate
		{
			get { return (DataTemplate)GetValue(GroupHeaderTemplateProperty); }
			set { SetValue(GroupHeaderTemplateProperty, value); }
		}

		public ICommand ItemClickCommand
		{
			get { return (ICommand)GetValue(ItemClickCommandProperty); }
			set { SetValue(ItemClickCommandProperty, value); }
		}

		public double ItemHeight
		{
			get { return (double)GetValue(ItemHeightProperty); }
			set { SetValue(ItemHeightProperty, value); }
		}

		public double GroupHeaderHeight
		{
			get { return (double)GetValue(GroupHeaderHeightProperty); }
			set { SetValue(GroupHeaderHeightProperty, value); }
		}

		private static void ItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var table = (DSTableView)bindable;
			// Unsubscribing from the old collection keeps it from rebuilding this table after it
			// has been replaced.
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= table.Source_CollectionChanged;
			if (newValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += table.Source_CollectionChanged;
			table.Rebuild();
		}

		private static void RebuildOnChange(BindableObject bindable, object oldValue, object newValue)
		{
			((DSTableView)bindable).Rebuild();
		}

		/// <summary>
		/// Any change, even a single added item, rebuilds every row; the event arguments are not
		/// examined.
		/// </summary>
		private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Rebuild();
		}

		private void Rebuild()
		{
			rows.Children.Clear();
			// Without a source or an item template the table stays empty, even when a group header
			// template is set.
			if (ItemsSource == null || ItemTemplate == null)
				return;

			foreach (var item in ItemsSource)
			{
				// An item is a group only when a header template is set and the item is itself
				// enumerable; any other item gets a single row. A string is enumerable, so with a
				// header template each string becomes a header followed by one row per character.
				if (GroupHeaderTemplate != null && item is IEnumerable group)
				{
					rows.Children.Add(CreateRow(GroupHeaderTemplate, item, GroupHeaderHeight, false));
					foreach (var groupItem in group)
						rows.Children.Add(CreateRow(ItemTemplate, groupItem, ItemHeight, true));
				}
				else
				{
					rows.Children.Add(CreateRow(ItemTemplate, item, ItemHeight, true));
				}
			}
		}

		private Xamarin.Forms.View CreateRow(DataTemplate template, object item, double height, bool tappable)
		{
			// A DataTemplateSelector picks the concrete template for each item and gets this table
			// as its container; a plain template is used as it is.
			var selector = template as DataTemplateSelector;
			var content = (selector?.SelectTemplate(item, this) ?? template).CreateContent();
			// The content may be a View or a ViewCell, whose View is unwrapped; any other content
			// leaves the row empty.
			var row = new ContentView
			{
				Content = content as Xamarin.Forms.View ?? (content as ViewCell)?.View,
				BindingContext = item
			};
			if (height > 0)
				row.HeightRequest = height;
			if (tappable)
			{
				var tap = new TapGestureRecognizer();
				tap.Tapped += (sender, e) =>
				{
					// A null command, or a false answer from CanExecute, makes the tap do nothing.
					if (ItemClickCommand?.CanExecute(item) == true)
						ItemClickCommand.Execute(item);
				};
				row.GestureRecognizers.Add(tap);
			}
			return row;
		}
	}
}
