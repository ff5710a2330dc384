/*
 * Builds in code a grouped table of one object's activity records. The view model supplies the
 * groups and their records. Each row shows the activity name and up to two blue task-record
 * labels, start and end. A label is shown only when its record exists, and a tap on it runs the
 * view model's TaskRecordSelectedCommand with that record. Tapping the row runs
 * ItemSelectedCommand.
 */
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.ViewModel;
using Xamarin.Forms;

namespace FastTrack_Mobile.View
{
    /// <summary>
    /// The activity records of an object in the sections open and finished; each shows its
    /// activity and its start and end task record, which open on a tap.
    /// </summary>
    public class WorldObjectActivityRecordsHistoryView : DSNavigationView
    {
        public WorldObjectActivityRecordsHistoryView(FTApiWorldObject worldObject)
        {
            Title = "Activities";
            // Must be set before the table is built: RecordLabel reads TaskRecordSelectedCommand
            // from this context, and without it the cast gives null and the call throws.
            BindingContext = new WorldObjectActivityRecordsHistoryViewModel(worldObject);

            var table = new DSTableView
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                GroupHeaderHeight = 50,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    // Each group header binds its text to the group's Name, shown bold on a light
                    // grey band.
                    var header = new Label { TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
                    header.SetBinding(Label.TextProperty, "Name");
                    return new StackLayout { Padding = new Thickness(20, 0), BackgroundColor = Color.FromHex("#EEEEEE"), Children = { header } };
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    var name = new Label { TextColor = Color.Black, FontSize = 16 };
                    // The row's binding context is an FTApiActivityRecord, so its activity name
                    // heads the row.
                    name.SetBinding(Label.TextProperty, nameof(FTApiActivityRecord.ActivityName));
                    return new StackLayout
                    {
                        Padding = new Thickness(20, 10),
                        Spacing = 2,
                        Children = { name, RecordLabel("StartRecord", "Start: "), RecordLabel("EndRecord", "Ende: ") }
                    };
                })
            };
            // Items is a collection of groups; the table reads each group's Name for its header
            // and its records for the rows.
            table.SetBinding(DSTableView.ItemsSourceProperty, "Items");
            table.SetBinding(DSTableView.ItemClickCommandProperty, "ItemSelectedCommand");
            Content = table;
        }

        /// <summary>
        /// The task name of the record at the path; hidden without a record, a tap opens it.
        /// </summary>
        private Label RecordLabel(string path, string prefix)
        {
            var label = new Label { TextColor = Color.Blue, FontSize = 14 };
            // For example, path "StartRecord" binds to StartRecord.TaskName and shows "Start: "
            // followed by that name.
            label.SetBinding(Label.TextProperty, path + ".TaskName", stringFormat: prefix + "{0}");
            // Visibility is bound to the record object itself, so the converter decides from the
            // record at the path, not from its name.
            label.SetBinding(IsVisibleProperty, new Binding(path, converter: new Model.Converter.ObjectVisibilityConverter()));
            // The command is taken once from the view's context when the label is built; it is not
            // a binding.
            var tap = new TapGestureRecognizer { Command = (BindingContext as WorldObjectActivityRecordsHistoryViewModel).TaskRecordSelectedCommand };
            // The parameter is the record object at the path, so the command receives the tapped
            // start or end record.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, path);
            label.GestureRecognizers.Add(tap);
            return label;
        }
    }
}
