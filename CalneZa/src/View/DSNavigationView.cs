using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CalneZa.Model;
using Xamarin.Forms;

namespace CalneZa.View
{
	/// <summary>
	/// A screen shown by a DSNavigationPage, pushed on its container or as a modal view. The page
	/// calls the lifecycle methods; each passes the call on to a DSNavigationViewModel binding
	/// context and to the navigation views nested in this one.
	/// </summary>
	public class DSNavigationView : ContentView, IDSNavigationViewLifecycle
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(
			nameof(Title), typeof(string), typeof(DSNavigationView), null,
			propertyChanged: (bindable, oldValue, newValue) => (bindable as DSNavigationView)?.RaiseHeaderChanged());

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		private DSOptionItem leftAccessoryItem;
		public DSOptionItem LeftAccessoryItem
		{
			get { return leftAccessoryItem; }
			set
			{
				leftAccessoryItem = value;
				RaiseHeaderChanged();
			}
		}

		/// <summary>
		/// Offered by the header's options button while this view is on top.
		/// </summary>
		public ObservableCollection<DSOptionItem> Options { get; } = new ObservableCollection<DSOptionItem>();

		public object AttachedObject { get; set; }

		/// <summary>
		/// The page this view was pushed on; null until it is attached.
		/// </summary>
		public DSNavigationPage NavigationPage { get; internal set; }

		/// <summary>
		/// Raised when the title, the left item or the options change, so the header can follow.
		/// </summary>
		internal event EventHandler HeaderChanged;

		public DSNavigationView()
		{
			Options.CollectionChanged += (sender, e) => RaiseHeaderChanged();
		}

		internal void RaiseHeaderChanged()
		{
			HeaderChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The options the header offers for this view.
		/// </summary>
		internal virtual IEnumerable<DSOptionItem> HeaderOptions => Options;

		/// <summary>
		/// The navigation views inside this one that share its lifecycle.
		/// </summary>
		internal virtual IEnumerable<DSNavigationView> NestedViews => FindNested(Content);

		private static IEnumerable<DSNavigationView> FindNested(Element element)
		{
			if (element == null)
				yield break;
			if (element is DSNavigationView view)
			{
				yield return view;
				yield break;
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
			{
				foreach (var nested in FindNested(child))
					yield return nested;
			}
		}

		public virtual void OnAppear()
		{
			(BindingContext as DSNavigationViewModel)?.OnAppear();
			foreach (var view in NestedViews.ToList())
				view.OnAppear();
		}

		public virtual void OnDisappear()
		{
			(BindingContext as DSNavigationViewModel)?.OnDisappear();
			foreach (var view in NestedViews.ToList())
				view.OnDisappear();
		}

		public virtual void OnAttach()
		{
			(BindingContext as DSNavigationViewModel)?.OnAttach();
			foreach (var view in NestedViews.ToList())
			{
				view.NavigationPage = NavigationPage;
				view.OnAttach();
			}
		}

		public virtual void OnDetach()
		{
			(BindingContext as DSNavigationViewModel)?.OnDetach();
			foreach (var view in NestedViews.ToList())
				view.OnDetach();
		}
	}
}
