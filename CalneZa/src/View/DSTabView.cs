/*
 * Hosts child navigation views as tabs and forwards lifecycle calls to them. Attach and detach go
 * to every tab, while appear and disappear go only to the selected one. The attached and appeared
 * flags record the host's own state, so that SetItems and Select bring newly set or newly selected
 * tabs into that same state. A child's HeaderChanged is passed on only when the selected tab
 * raises it, because only that tab's options appear in HeaderOptions.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CalneZa.View
{
	/// <summary>
	/// Shows one of several navigation views at a time, under a tab bar of their titles. The
	/// header offers this view's options together with those of the selected tab.
	/// </summary>
	public class DSTabView : DSNavigationView
	{
		private readonly StackLayout tabBar;
		private readonly ContentView tabContent;
		/// <summary>
		/// Kept in the same order as the tab bar's buttons; Select relies on index i meaning the
		/// same tab in both.
		/// </summary>
		private DSNavigationView[] items = new DSNavigationView[0];
		private bool attached;
		private bool appeared;

		public DSTabView()
		{
			tabBar = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, HeightRequest = 44 };
			tabContent = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
			Content = new StackLayout { Spacing = 0, Children = { tabBar, tabContent } };
		}

		public DSNavigationView SelectedItem { get; private set; }

		public void SetItems(params DSNavigationView[] views)
		{
			// Old tabs are unhooked and, if the host is attached, detached before they are
			// replaced, so they stop raising header changes into this view.
			foreach (var item in items)
			{
				item.HeaderChanged -= Item_HeaderChanged;
				if (attached)
					item.OnDetach();
			}

			items = views ?? new DSNavigationView[0];
			tabBar.Children.Clear();
			foreach (var item in items)
			{
				var button = new Button
				{
					Text = item.Title,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent
				};
				var tabItem = item;
				button.Clicked += (sender, e) => Select(tabItem);
				tabBar.Children.Add(button);
				item.HeaderChanged += Item_HeaderChanged;
				// When the host is already attached, new tabs get its NavigationPage and are
				// attached at once, as OnAttach would have done.
				if (attached)
				{
					item.NavigationPage = NavigationPage;
					item.OnAttach();
				}
			}

			// Cleared first so that Select does not skip a first tab equal to the previous
			// selection; with no views, Select(null) empties the content.
			SelectedItem = null;
			Select(items.FirstOrDefault());
		}

		private void Select(DSNavigationView item)
		{
			// Selecting the current tab again does nothing, so appear and disappear calls are not
			// repeated.
			if (item == SelectedItem)
				return;
			if (appeared)
				SelectedItem?.OnDisappear();
			SelectedItem = item;
			tabContent.Content = item;
			for (int i = 0; i < items.Length; i++)
			{
				// SetItems adds exactly one button per item, so the cast and index i always refer
				// to items[i].
				var button = (Button)tabBar.Children[i];
				button.FontAttributes = items[i] == item ? FontAttributes.Bold : FontAttributes.None;
				button.TextColor = items[i] == item ? Color.Blue : Color.Gray;
			}
			if (appeared)
				item?.OnAppear();
			RaiseHeaderChanged();
		}

		private void Item_HeaderChanged(object sender, System.EventArgs e)
		{
			if (sender == SelectedItem)
				RaiseHeaderChanged();
		}

		/// <summary>
		/// This view's own options come first, followed by those of the selected tab.
		/// </summary>
		internal override IEnumerable<DSOptionItem> HeaderOptions =>
			SelectedItem == null ? Options : Options.Concat(SelectedItem.HeaderOptions);

		/// <summary>
		/// Tabs are managed here, so the base class finds no nested views of its own.
		/// </summary>
		internal override IEnumerable<DSNavigationView> NestedViews => Enumerable.Empty<DSNavigationView>();

		public override void OnAppear()
		{
			base.OnAppear();
			appeared = true;
			// The selected tab appears after the host does, and it also disappears after the host
			// in OnDisappear.
			SelectedItem?.OnAppear();
		}

		public override void OnDisappear()
		{
			base.OnDisappear();
			appeared = false;
			SelectedItem?.OnDisappear();
		}

		public override void OnAttach()
		{
			base.OnAttach();
			attached = true;
			foreach (var item in items)
			{
				item.NavigationPage = NavigationPage;
				item.OnAttach();
			}
		}

		public override void OnDetach()
		{
			base.OnDetach();
			attached = false;
			foreach (var item in items)
				item.OnDetach();
		}
	}
}
