/*
 * Shows a modal picker that lets the user drill down through a parameter's tree of data categories
 * and pick a value, or type one in, and returns the choice as a string array. ShowAsync builds the
 * dialog, stores a TaskCompletionSource in AttachedObject and makes both select and cancel dismiss
 * it. When the view detaches, OnDismissed completes that task with Result, which is still null
 * after a cancel. CategoryTree holds the path from the root to the shown category, and the first
 * load, tapping a group and the back arrow all update it through LoadCategory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using Xamarin.Forms;

using FastTrack_Mobile.Model.ApiResult;

namespace FastTrack_Mobile.View
{
    public partial class ObjectTypeParameterDataItemSelectDialog : DSNavigationView
    {
        public class TableEntry
        {
            public string Entry { get; set; }
            public FTApiDataCategory Category { get; set; }
            /// <summary>
            /// A plain value shows its text and a group shows its category name.
            /// </summary>
            public string Title => Entry ?? Category?.Name;
            public bool IsGroup => Category != null;
        }

        public static async Task<string[]> ShowAsync(FTApiObjectTypeParameter parameter, bool allowManualEntry)
        {

            // The returned task completes only once the view detaches and OnDismissed runs, not
            // when a value is picked.
            var tcs = new TaskCompletionSource<string[]>();

            var alert = new ObjectTypeParameterDataItemSelectDialog(parameter, allowManualEntry) { AttachedObject = tcs };

            alert.OnSelect = async (dialog, attachment) =>
            {
                await dialog?.Dismiss();
            };
            alert.OnCancel = async (dialog, attachment) =>
            {
                await dialog?.Dismiss();
            };

            alert.OnDismissed = (dialog, attachment) =>
            {
                (attachment as TaskCompletionSource<string[]>)?.SetResult(dialog.Result);
            };

            await DSAlertView.DefaultNavigationPage.PushModalView(alert, true, false);

            DSAlertView.DefaultNavigationPage.DismissModalOnTapOutside = false;

            return await tcs.Task;
        }

        private List<FTApiDataCategory> CategoryTree { get; set; } = new List<FTApiDataCategory>();
        public DSObservableRangeCollection<TableEntry> Items { get; set; } = new DSObservableRangeCollection<TableEntry>();

        public ObjectTypeParameterDataItemSelectDialog(FTApiObjectTypeParameter parameter, bool allowManualEntry)
        {
            InitializeComponent();
            ManualButton.IsVisible = allowManualEntry;
            Parameter = parameter;
            // If ParseData gives null, an unnamed root is used, so the title falls back to
            // Parameter.Name.
            LoadCategory(Parameter.ParseData() ?? new FTApiDataCategory(null, null));
            ItemSelectedCommand = new Command<TableEntry>(ItemSelected);
            BindingContext = this;
        }

        private FTApiObjectTypeParameter Parameter { get; set; }

        public ICommand ItemSelectedCommand { get; set; }
        public string[] Result { get; set; }

        public Action<ObjectTypeParameterDataItemSelectDialog, object> OnSelect { get; set; }
        public Action<ObjectTypeParameterDataItemSelectDialog, object> OnCancel { get; set; }
        public Action<ObjectTypeParameterDataItemSelectDialog, object> OnDismissed { get; set; }

        private void LoadCategory(FTApiDataCategory category)
        {

            // A category already on the path means a step back, so everything after it is dropped;
            // with path [root, A, B], loading A leaves [root, A]. Any other category is pushed as
            // a new level.
            if (CategoryTree.Contains(category))
            {
                while (CategoryTree.Last() != category)
                {
                    CategoryTree.RemoveAt(CategoryTree.Count - 1);
                }
            }
            else
            {
                CategoryTree.Add(category);
            }

            TitleLabel.Text = category.Name ?? Parameter.Name;

            BackButton.IsVisible = CategoryTree.Count > 1;

            var entries = new List<TableEntry>();
            // Values are listed before subcategories.
            entries.AddRange(category.Values.Select(x => new TableEntry() { Entry = x }));
            entries.AddRange(category.SubCategories.Select(x => new TableEntry() { Category = x }));

            Items.ReplaceRange(entries);
        }


        private void ItemSelected(TableEntry item)
        {


            // Groups open a deeper level; only the first value picked sets Result, so further taps
            // before the dialog closes are ignored.
            if (item.IsGroup)
            {
                LoadCategory(item.Category);
            }
            else if (Result == null)
            {
                var list = new List<string>();

                // The root at index 0 is left out; with path [root, A, B], picking "x" gives ["A",
                // "B", "x"].
                list.AddRange(CategoryTree.GetRange(1, CategoryTree.Count - 1).Select(x => x.Name));
                list.Add(item.Title);

                Result = list.ToArray();

                OnSelect?.Invoke(this, AttachedObject);
            }

        }
        private void BackArrow_Tapped(object sender, EventArgs e)
        {
            if (CategoryTree.Count > 1)
            {
                // The second-to-last entry is the parent, and LoadCategory trims the path back to
                // it.
                LoadCategory(CategoryTree[CategoryTree.Count - 2]);
            }
        }

        private void Handle_ManualEntry(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {

                var result = await UserDialogs.Instance.PromptAsync(new PromptConfig() { Title = Parameter.Name, AutoCorrectionConfig = AutoCorrectionConfig.No });
                // A cancelled or empty prompt leaves the dialog open.
                if (result.Ok && !string.IsNullOrEmpty(result.Text))
                {
                    // A typed value is returned alone, without the category path.
                    Result = new string[] { result.Text };
                    OnSelect?.Invoke(this, AttachedObject);
                }
            });
        }

        private void Handle_Cancel(object sender, EventArgs e)
        {
            OnCancel?.Invoke(this, AttachedObject);
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // This runs on every detach, including after cancel, so the awaiting caller always
            // gets a result.
            OnDismissed?.Invoke(this, AttachedObject);
        }

        public async Task Dismiss()
        {
            await NavigationPage?.PopModalView(false);
        }
    }
}
