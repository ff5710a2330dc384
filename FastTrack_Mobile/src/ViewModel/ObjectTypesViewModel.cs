/*
 * Lists all object types from FTApiService. Admin users can delete a type through an options menu.
 * Selecting a row opens a type only when it is the tire object type that TireService holds.
 * Creating a new type prompts for a name and, when TireService recognises the name as a tire type,
 * loads the full type, lets TireService add missing parameters and caches the result as
 * TireService.Instance.TireObjectType.
 */
using Acr.UserDialogs;
using CalneZa.Model;
using CalneZa.View;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.ViewModel.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class ObjectTypesViewModel : ListViewModel
    {
        public IDSAsyncCommand NewObjectTypeCommand { get; set; }

        public ObjectTypesViewModel()
        {
            NewObjectTypeCommand = new DSAsyncCommand(NewObjectType);
        }

        /// <summary>
        /// The loading indicator covers the service call; if the list is null, an empty item list
        /// is returned.
        /// </summary>
        public override async Task<List<TextItemViewModel>> OnReload(string filter)
        {
            await base.OnReload(filter);

            await (Application.Current as App).ShowLoading();

            List<TextItemViewModel> items = new List<TextItemViewModel>();

            List<FTApiObjectTypeShort> objectTypes = await FTApiService.Instance.ObjectTypeList();
            if (objectTypes != null)
            {
                foreach (FTApiObjectTypeShort objectType in objectTypes)
                {
                    items.Add(new TextItemViewModel(objectType)
                    {
                        TitleFunc = (val) => (val as FTApiObjectTypeShort)?.Name,
                        HasOptions = (Application.Current as App).CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN
                    });
                }
            }

            await (Application.Current as App).HideLoading();

            return items;
        }

        public override async Task OnItemSelectedAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            // If TireService has no TireObjectType, the lifted comparison against null is false
            // and nothing opens.
            FTApiObjectTypeShort type = item.Value as FTApiObjectTypeShort;

            // Only navigate to the tire object type
            if (type.TypeId == TireService.Instance.TireObjectType?.TypeId)
            { 
                NavigationService.Instance.ObjectType(type.TypeId);
            }
        }

        /// <summary>
        /// After the user confirms, calls the delete service and reports the outcome in an alert.
        /// The page is popped whether or not the delete succeeded.
        /// </summary>
        public override async Task OnItemOptionsAsync(TextItemViewModel item)
        {
            await base.OnItemSelectedAsync(item);

            string[] options = new string[] { "Objekttyp löschen" };
            string action = await DSAlertView.ShowActionAlertAsync((item.Value as FTApiObjectTypeShort)?.Name, "Abbrechen", null, options);
            if (options.Contains(action))
            {
                await (Application.Current as App).ShowLoading();

                // The service result counts as success only when it is exactly true.
                bool? ok = await FTApiService.Instance.ObjectTypeDelete((item.Value as FTApiObjectTypeShort).TypeId, false);
                if (ok == true)
                {
                    UserDialogs.Instance.Alert("Der Objekttyp wurde gelöscht");
                }
                else
                {
                    UserDialogs.Instance.Alert("Beim Abruf der Daten ist ein Fehler aufgetreten");
                }

                await (Application.Current as App).HideLoading();

                NavigationService.Instance.Pop();
            }
        }

        async Task NewObjectType()
        {
            PromptResult pResult = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.Name,
                OkText = "Objekttyp anlegen",
                CancelText = "Abbrechen",
                Title = "Namen eingeben",
            });

            // The duplicate check compares the exact, case-sensitive name with the rows already
            // loaded; rows without a name give null, which "== true" treats as no match.
            if (pResult.Ok && !string.IsNullOrWhiteSpace(pResult.Text) && !Items.Where(item => (item.Value as FTApiObjectTypeShort)?.Name.Equals(pResult.Text) == true).Any())
            {
                string name = pResult.Text;

                await (Application.Current as App).ShowLoading();

                FTApiObjectTypeShort result = await FTApiService.Instance.ObjectTypeNew(name, true);

                await (Application.Current as App).HideLoading();

                // A null result, meaning creation failed, shows nothing further and leaves the
                // list as it was.
                if (result != null)
                {
                    // If this is a tire object type: Load the complete type and check all params
                    if (TireService.CheckTireObjectName(result.Name))
                    {
                        FTApiObjectType fullObject = await FTApiService.Instance.ObjectTypeInfo(result.TypeId);
                        if (await TireService.Instance.AddParamsToTireObjectTypeIfNecessary(fullObject))
                        {
                            // If we changed something, we need to reload the object
                            TireService.Instance.TireObjectType = await FTApiService.Instance.ObjectTypeInfo(result.TypeId);
                        }
                        else
                        {
                            // Otherwise we simply keep it
                            TireService.Instance.TireObjectType = fullObject;
                        }
                    }

                    // The alert uses the entered name as its title, and the list is then reloaded
                    // so the new type appears.
                    UserDialogs.Instance.Alert("Der Objekttyp wurde erfolgreich angelegt", name);

                    ReloadData();
                }
            }
        }
    }
}
