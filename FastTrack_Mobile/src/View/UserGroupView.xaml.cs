/*
 * Builds a user group navigation page bound to a view model made from the given id, with a home
 * icon as its left accessory.
 */
using System;
using FastTrack_Mobile.ViewModel;
using CalneZa.View;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FastTrack_Mobile.Service;

namespace FastTrack_Mobile.View {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	   public partial class UserGroupView : DSNavigationView{
		  public UserGroupView (Int64 id) {
			  // Creates the XAML elements before the binding context is set.
			  this.InitializeComponent ();
			  this.BindingContext = new UserGroupViewModel(id);
			  this.LeftAccessoryItem = new DSOptionItem(){ Image = ImageSource.FromFile("home"), Selected = NavigationService.Instance.Main };
		  }
	   }
}
