using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalneZa.View
{
	/// <summary>
	/// A page with a header (left item, title of the top view, options button), an optional
	/// header view below it, a navigation container holding a stack of views and a layer for
	/// modal views on top of everything.
	/// </summary>
	public class DSNavigationPage : ContentPage
	{
		private readonly Grid root;
		private readonly ImageButton leftItemButton;
		private readonly Label titleLabel;
		private readonly Button optionsButton;
		private readonly ContentView headerViewSlot;
		private readonly List<Grid> modalLayers = new List<Grid>();
		private readonly List<DSNavigationView> modalViews = new List<DSNavigationView>();
		private DSNavigationView headerSource;

		public DSNavigationPage()
		{
			leftItemButton = new ImageButton { WidthRequest = 44, HeightRequest = 44, BackgroundColor = Color.Transparent, IsVisible = false };
			leftItemButton.Clicked += (sender, e) => headerSource?.LeftAccessoryItem?.Choose();
			titleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black
			};
			optionsButton = new Button { Text = "⋮", WidthRequest = 44, BackgroundColor = Color.Transparent, IsVisible = false };
			optionsButton.Clicked += async (sender, e) => await ShowOptions();

			var header = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HeightRequest = 50,
				Padding = new Thickness(10, 0),
				BackgroundColor = Color.AliceBlue,
				Children = { leftItemButton, titleLabel, optionsButton }
			};
			headerViewSlot = new ContentView();
			Container = new DSNavigationContainer(this);
			Container.TopViewChanged += (sender, e) => UpdateHeader();

			root = new Grid { RowSpacing = 0 };
			root.Children.Add(new StackLayout
			{
				Spacing = 0,
				Children = { header, headerViewSlot, Container }
			});
			Content = root;
		}

		public DSNavigationContainer Container { get; }

		/// <summary>
		/// Shown between the header and the container; null leaves the slot empty.
		/// </summary>
		public Xamarin.Forms.View HeaderView
		{
			get { return headerViewSlot.Content; }
			set { headerViewSlot.Content = value; }
		}

		public bool HasModalView => modalViews.Count > 0;

		/// <summary>
		/// The modal view on top, or null.
		/// </summary>
		public DSNavigationView ModalView => modalViews.LastOrDefault();

		/// <summary>
		/// Whether a tap outside the modal view (or the back button) dismisses it. Every push
		/// resets it to true.
		/// </summary>
		public bool DismissModalOnTapOutside { get; set; } = true;

		/// <summary>
		/// With a modal view open: whether it may be dismissed; otherwise whether the container
		/// can pop.
		/// </summary>
		public bool CanGoBack => HasModalView ? DismissModalOnTapOutside : Container.CanGoBack;

		/// <summary>
		/// Shows the view above everything on a dimmed layer. With fillPage the view takes the
		/// whole page, otherwise it is centred at its requested size.
		/// </summary>
		public Task PushModalView(DSNavigationView view, bool animated = true, bool fillPage = false)
		{
			if (view == null)
				return Task.CompletedTask;

			var layer = new Grid { BackgroundColor = Color.FromRgba(0, 0, 0, 0.4) };
			var outside = new BoxView { BackgroundColor = Color.Transparent };
			var tap = new TapGestureRecognizer();
			tap.Tapped += async (sender, e) =>
			{
				if (DismissModalOnTapOutside && ModalView == view)
					await PopModalView(animated);
			};
			outside.GestureRecognizers.Add(tap);
			layer.Children.Add(outside);

			view.HorizontalOptions = fillPage ? LayoutOptions.Fill : LayoutOptions.Center;
			view.VerticalOptions = fillPage ? LayoutOptions.Fill : LayoutOptions.Center;
			layer.Children.Add(view);

			modalLayers.Add(layer);
			modalViews.Add(view);
			root.Children.Add(layer);
			DismissModalOnTapOutside = true;

			view.NavigationPage = this;
			view.OnAttach();
			view.OnAppear();
			UpdateHeader();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Removes the top modal view; it disappears and is detached.
		/// </summary>
		public Task PopModalView(bool animated = true)
		{
			if (!HasModalView)
				return Task.CompletedTask;

			var view = modalViews.Last();
			var layer = modalLayers.Last();
			modalViews.RemoveAt(modalViews.Count - 1);
			modalLayers.RemoveAt(modalLayers.Count - 1);
			root.Children.Remove(layer);
			layer.Children.Remove(view);
			DismissModalOnTapOutside = true;

			view.OnDisappear();
			view.OnDetach();
			UpdateHeader();
			return Task.CompletedTask;
		}

		private void UpdateHeader()
		{
			var top = Container.TopView;
			if (headerSource != top)
			{
				if (headerSource != null)
					headerSource.HeaderChanged -= HeaderSource_HeaderChanged;
				headerSource = top;
				if (headerSource != null)
					headerSource.HeaderChanged += HeaderSource_HeaderChanged;
			}

			titleLabel.Text = top?.Title;
			leftItemButton.Source = top?.LeftAccessoryItem?.Image;
			leftItemButton.IsVisible = top?.LeftAccessoryItem != null;
			optionsButton.IsVisible = top != null && top.HeaderOptions.Any();
		}

		private void HeaderSource_HeaderChanged(object sender, EventArgs e)
		{
			UpdateHeader();
		}

		private async Task ShowOptions()
		{
			var options = headerSource?.HeaderOptions.ToList();
			if (options == null || options.Count == 0)
				return;

			var chosen = await DSAlertView.ShowActionAlertOnPageAsync(this, null, "Abbrechen", null, options.Select(x => x.Title).ToArray());
			options.FirstOrDefault(x => x.Title == chosen)?.Choose();
		}
	}

	/// <summary>
	/// The stack of views of a DSNavigationPage; only the top view is shown.
	/// </summary>
	public class DSNavigationContainer : ContentView
	{
		private readonly DSNavigationPage page;
		private readonly List<DSNavigationView> stack = new List<DSNavigationView>();

		internal DSNavigationContainer(DSNavigationPage page)
		{
			this.page = page;
			VerticalOptions = LayoutOptions.FillAndExpand;
		}

		internal event EventHandler TopViewChanged;

		public DSNavigationView TopView => stack.LastOrDefault();

		public bool CanGoBack => stack.Count > 1;

		public bool BackAnimationEnabled { get; set; } = true;

		public void Push(DSNavigationView view, bool animated = true)
		{
			TopView?.OnDisappear();
			stack.Add(view);
			Show(view);
			view.NavigationPage = page;
			view.OnAttach();
			view.OnAppear();
		}

		/// <summary>
		/// Pops the top view unless its view model refuses in ShouldGoBack.
		/// </summary>
		public async Task Pop(bool animated = true)
		{
			if (!CanGoBack)
				return;
			var top = TopView;
			if (top.BindingContext is Model.DSNavigationViewModel viewModel && !await viewModel.ShouldGoBack())
				return;
			if (top != TopView)
				return;

			stack.Remove(top);
			Show(TopView);
			top.OnDisappear();
			top.OnDetach();
			TopView.OnAppear();
		}

		/// <summary>
		/// Replaces the whole stack with the given view.
		/// </summary>
		public void SetRoot(DSNavigationView view)
		{
			var removed = stack.ToList();
			removed.LastOrDefault()?.OnDisappear();
			stack.Clear();
			foreach (var old in Enumerable.Reverse(removed))
				old.OnDetach();
			Push(view);
		}

		private void Show(DSNavigationView view)
		{
			Content = view;
			TopViewChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
