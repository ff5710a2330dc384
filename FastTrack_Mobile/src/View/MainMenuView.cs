using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;

namespace FastTrack_Mobile.View
{
    /// <summary>
    /// The main menu: one entry for each area of the app and log out.
    /// </summary>
    public class MainMenuView : TextCellListView
    {
        public MainMenuView()
        {
            Title = "FastTrack";
            BindingContext = new MainMenuViewModel();
        }
    }
}
