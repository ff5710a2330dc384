/*
 * Builds two task-selection screens: a single grouped list, and a tabbed view offering the same
 * choice by object type, object group and a general list. Both hand the optional world id and the
 * type and group filters to their view models, and both put a home button on the left that returns
 * to the main screen.
 */
using CalneZa.View;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View.Base;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    public class RecordTaskSelectionListView : GroupedTextCellListView
    {
        public RecordTaskSelectionListView(string worldId = null, long typeFilter = 0, long groupFilter = 0)
        {
            Title = "Aufgabe auswählen";
            // One view model receives all three filters here, whereas the tabbed view below splits
            // them across separate tabs.
            BindingContext = new RecordTaskTasksListViewModel(worldId, typeFilter, groupFilter);
            LeftAccessoryItem = new DSOptionItem
            {
                Image   = ImageSource.FromFile("home"),
                Selected= () => NavigationService.Instance.Main()
            };
        }
    }

    public class RecordTaskSelectionView : DSTabView
    {
        public RecordTaskSelectionView(string worldId = null, long typeFilter = 0, long groupFilter = 0)
        {
            Title = "Aufgabe auswählen";
            
            var type = new GroupedTextCellListView
            {
                Title       = typeFilter == 0 ? "Objekttypen" : "Objekttyp",
                BindingContext = new RecordTaskTasksTypesViewModel(worldId: worldId, typeFilter: typeFilter)
            };

            var group = new GroupedTextCellListView
            {
                Title       = groupFilter == 0 ? "Objektgruppen" : "Objektgruppe",
                BindingContext = new RecordTaskTasksGroupsViewModel(worldId: worldId, groupFilter: groupFilter)
            };

            // This tab is an ungrouped list that receives only worldId, so neither filter affects
            // it.
            var all = new TextCellListView()
            {
                Title       = "Allgemein", 
                BindingContext = new RecordTaskTasksAllViewModel(worldId)
            };
            
            SetItems(new DSNavigationView[] { type, group, all });

            LeftAccessoryItem = new DSOptionItem
            {
                Image   = ImageSource.FromFile("home"),
                Selected= () => NavigationService.Instance.Main()
            };
        }
    }
}
