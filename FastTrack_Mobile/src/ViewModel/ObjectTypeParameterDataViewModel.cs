/*
 * Edits the data of a list-type object-type parameter as a tree of categories, one page per
 * category, each listing that category's string entries and then its sub-categories. Every page
 * opened for a sub-category gets the same ParameterEditSession, so all pages share the object type
 * id, the parameter and the unsaved-changes flag. Adding and deleting change the FTApiDataCategory
 * objects in place, so edits made on a sub-page are already part of the tree held by the page
 * above it. The constructors set MainActionTitle only when no sub-category is given, and only
 * pages with that title offer saving or prompt about unsaved changes on leaving.
 */
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using FastTrack_Mobile.ViewModel.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class ObjectTypeParameterDataViewModel : ListViewModel
    {
        public ICommand AddEntryCommand { get; set; }
        public ICommand AddCategoryCommand { get; set; }

        public ParameterEditSession EditSession { get; private set; }

        public FTApiDataCategory DisplayCategory { get; private set; }

        public ObjectTypeParameterDataViewModel(long objectTypeId, FTApiObjectTypeParameter parameter)
        {
            // This session object is handed on unchanged to every sub-page opened from here.
            EditSession = new ParameterEditSession { ObjectTypeId = objectTypeId, Parameter = parameter };
            MainActionTitle = "Änderungen auf Server speichern";
            AddEntryCommand = new DSAsyncCommand(AddEntry);
            AddCategoryCommand = new DSAsyncCommand(AddCategory);
            // When ParseData yields null, a new category built from two nulls is shown instead.
            DisplayCategory = parameter.ParseData() ?? new FTApiDataCategory(null, null); 
        }

        public ObjectTypeParameterDataViewModel(ParameterEditSession editSession, FTApiDataCategory subCategory)
        {
            EditSession = editSession;
            if (subCategory == null)
            {
                MainActionTitle = "Änderungen auf Server speichern";
            }
            AddEntryCommand = new DSAsyncCommand(AddEntry);
            AddCategoryCommand = new DSAsyncCommand(AddCategory);
            // A given sub-category wins; otherwise the parameter's parsed data is used, and a new
            // category built from nulls is the last fallback.
            DisplayCategory = subCategory ?? editSession.Parameter.ParseData() ?? new FTApiDataCategory(null, null);
        }

        /// <summary>
        /// Builds the rows from DisplayCategory: all string values first, then all sub-categories,
        /// each in the list's stored order. The add methods keep that order sorted; the filter is
        /// only passed to the base.
        /// </summary>
        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            List<TextItemViewModel> items = new List<TextItemViewModel>();

            foreach (string value in DisplayCategory.Values)
            {
                // HasOptions is true only when the current user's type equals TYPE_ADMIN; with no
                // current user the comparison is false, so no options are shown.
                items.Add(new TextItemViewModel(value) { TitleFunc = (val) => val as string, HasOptions = (App.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN });
            }
            foreach (FTApiDataCategory subCat in DisplayCategory.SubCategories)
            {
                items.Add(new TextItemViewModel(subCat) { TitleFunc = (val) => (val as FTApiDataCategory).Name, HasOptions = (App.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN });
            }

            return items;
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            // If the value is an FTApiDataCategory (i.e. we look at a subcategory) -> show that one
            if (item.Value is FTApiDataCategory cat)
            {
                // String entries open nothing; a sub-category opens a new page that shares this
                // EditSession and does not get a main action.
                NavigationService.Instance.ObjectTypeParameterData(new ObjectTypeParameterDataViewModel(EditSession, cat));
            }
        }

        /// <summary>
        /// Offers one delete option for the tapped entry or group. Confirming removes it from this
        /// page's category in place, redraws the list and marks the shared session as changed.
        /// </summary>
        public override async Task OnItemOptionsAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            string title = null;
            string[] options = null;

            if (item.Value is string)
            {
                title = item.Value as string;
                options = new string[] { "Eintrag löschen" };
            }
            else if (item.Value is FTApiDataCategory cat)
            {
                title = cat.Name;
                options = new string[] { "Gruppe löschen" };
            }

            string action = await DSAlertView.ShowActionAlertAsync(title, "Abbrechen", null, options);
            // Cancelling or dismissing gives a result that is not in options, so nothing is
            // removed.
            if (options.Contains(action))
            {
                if (item.Value is string)
                {
                    DisplayCategory.Values.Remove(item.Value as string);
                }
                else if (item.Value is FTApiDataCategory category)
                {
                    DisplayCategory.SubCategories.Remove(category);
                }

                ReloadData();

                EditSession.UnsavedChanges = true;
            }
        }

        /// <summary>
        /// Returning false keeps the page open. This happens when the user dismisses the prompt or
        /// when the chosen save fails. Choosing to discard returns true without saving.
        /// </summary>
        public override async Task<bool> ShouldGoBack()
        {
            if (MainActionTitle != null && EditSession.UnsavedChanges)
            {
                string action_save = "Änderungen speichern";
                string action_discard = "Änderungen verwerfen";
                string action = await DSAlertView.ShowActionAlertAsync("Es gibt ungesicherte Änderungen", action_save, action_discard);
                if (action == null)
                {
                    return false;
                }
                else if (action == action_save)
                {
                    if (!await SaveChangesAsync())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        async Task AddEntry()
        {
            var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.Name,
                OkText = "Eintrag hinzufügen",
                CancelText = "Abbrechen",
                Title = "Namen eingeben",
            });

            // The entry is added only if OK was pressed, the text is not blank and the exact,
            // case-sensitive text is not already present. Sorting afterwards keeps the list
            // ordered; for example, adding "A" to ["B"] gives ["A","B"].
            if (result.Ok && !string.IsNullOrWhiteSpace(result.Text) && !DisplayCategory.Values.Contains(result.Text))
            {
                DisplayCategory.Values.Add(result.Text);
                DisplayCategory.Values.Sort();
                ReloadData();

                EditSession.UnsavedChanges = true;
            }
        }

        async Task AddCategory()
        {
            var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.Name,
                OkText = "Gruppe hinzufügen",
                CancelText = "Abbrechen",
                Title = "Namen eingeben",
            });

            // Duplicate check runs against the existing sub-category names.
            if (result.Ok && !string.IsNullOrWhiteSpace(result.Text) && !DisplayCategory.SubCategories.Any(x => x.Name == result.Text))
            {
                DisplayCategory.SubCategories.Add(new FTApiDataCategory(result.Text, null));
                // Keeps the groups ordered by name with string.CompareTo; for example, adding
                // "Alpha" to ["Beta"] gives ["Alpha","Beta"].
                DisplayCategory.SubCategories.Sort((x, y) => x.Name.CompareTo(y.Name));
                ReloadData();

                EditSession.UnsavedChanges = true;
            }
        }

        async public override Task OnMainActionAsync()
        {
            await SaveChangesAsync();
        }

        /// <summary>
        /// Sends the current category to the server and returns whether it succeeded, which lets
        /// ShouldGoBack keep the page open when saving fails. Both null and false from the service
        /// count as failure.
        /// </summary>
        async Task<bool> SaveChangesAsync()
        {
            bool success = false;

            await (Application.Current as App).ShowLoading();

            // The category tree from this page down is sent as the parameter's new data.
            bool? ok = await FTApiService.Instance.ObjectTypeParameterUpdateData(EditSession.ObjectTypeId, EditSession.Parameter.ParameterId, DisplayCategory);
            if (ok != true)
            {
                UserDialogs.Instance.Alert("Beim Speichern ist ein Fehler aufgetreten. ");
            }
            else
            {
                // Clearing the shared flag also clears it for every page that uses this session.
                EditSession.UnsavedChanges = false;
                success = true;
            }

            await (Application.Current as App).HideLoading();

            return success;
        }

        /// <summary>
        /// Holds the mutable state shared by one root page and all of its sub-pages.
        /// </summary>
        public class ParameterEditSession
        {
            public long ObjectTypeId { get; set; }
            public FTApiObjectTypeParameter Parameter { get; set; }
            public bool UnsavedChanges { get; set; }
        }
    }
}
