/*
 * Shows one object type, loaded by id from FTApiService each time the page appears, together with
 * a row model for each of its parameters. TypeParameterTableEntryViewModel gives each parameter a
 * display name and a German type label. Only list-type parameters get a SelectCommand, which opens
 * the parameter data editor for that parameter.
 */
using CalneZa.Model;
using FastTrack_Mobile.Model.ApiResult;
using FastTrack_Mobile.Service;
using FastTrack_Mobile.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel
{
    public class ObjectTypeViewModel : DSNavigationViewModel
    {
        public override void OnAppear()
        {
            base.OnAppear();
            // The load is started without awaiting it, so OnAppear returns at once and the data
            // arrives later.
            TaskUtilities.FireAndForgetAsync(ReloadData());
        }

        private long ObjectTypeId { get; set; }
        public string Name => ObjectType?.Name;

        /// <summary>
        /// If the type or its parameter array is null, the lifted comparison is false.
        /// </summary>
        public bool HasParameters => ObjectType?.Parameters?.Length > 0;

        private FTApiObjectType ObjectType { get; set; }

        public List<TypeParameterTableEntryViewModel> Parameters { get; set; }


        public ObjectTypeViewModel(long typeId)
        {
            ObjectTypeId = typeId;
        }

        private async Task ReloadData()
        {
            await (Application.Current as App).ShowLoading();

            ObjectType = await FTApiService.Instance.ObjectTypeInfo(ObjectTypeId);
            // Parameters becomes null when the fetch fails, and the alert below is shown in that
            // case.
            Parameters = ObjectType?.Parameters?.Select(x => new TypeParameterTableEntryViewModel(ObjectTypeId, x)).ToList();
            if (ObjectType == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Beim Abrufen des Objekttyps ist ein Fehler aufgetreten");
            }

            // Passing null as the property name is the convention for "all properties changed", so
            // every binding refreshes.
            OnPropertyChanged(null);

            await (Application.Current as App).HideLoading();
        }
    }

    public class TypeParameterTableEntryViewModel : DSNavigationViewModel
    {
        public ICommand SelectCommand { get; set; }

        private long ObjectTypeId { get; set; }

        private FTApiObjectTypeParameter Parameter { get; set; }

        public string Name => Parameter?.Name;

        public string TypeString
        {
            get
            {
                // A null Parameter or an unlisted type falls to the default branch and gives null.
                FTApiObjectTypeParameter.ParameterType? type = Parameter?.Type;
                switch (type)
                {
                    case FTApiObjectTypeParameter.ParameterType.Text:
                        {
                            return "Text";
                        }
                    case FTApiObjectTypeParameter.ParameterType.Number:
                        {
                            return "Zahl";
                        }
                    case FTApiObjectTypeParameter.ParameterType.List:
                        {
                            return "Liste";
                        }
                    default:
                        {
                            return null;
                        }
                }
            }
        }

        public TypeParameterTableEntryViewModel(long objectTypeId, FTApiObjectTypeParameter param)
        {
            ObjectTypeId = objectTypeId;
            Parameter = param;

            // For other types SelectCommand stays null, so those rows have no action.
            if (param.Type == FTApiObjectTypeParameter.ParameterType.List)
            {
                SelectCommand = new Command(Select);
            }
        }

        private void Select()
        {
            NavigationService.Instance.ObjectTypeParameterData(new ObjectTypeParameterDataViewModel(ObjectTypeId, Parameter));
        }
    }
}
