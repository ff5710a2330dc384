using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Model.ApiResult;

namespace FastTrack_Mobile.Service
{
    /// <summary>
    /// Tires, cars and tire storages are object types found by their names. The tire type carries
    /// the parameters that the tire screens read; the four wheel positions are world id
    /// descriptions of a tire's NFC tags.
    /// </summary>
    public class TireService
    {
        public static TireService Instance => _sharedService.Value;
        private static readonly Lazy<TireService> _sharedService = new Lazy<TireService>(() => new TireService());

        public const string TIRE_OBJECT_NAME = "Reifensatz";
        public const string CAR_OBJECT_NAME = "Fahrzeug";
        public const string TIRE_STORAGE_OBJECT_NAME = "Reifenlager";

        public const string PARAMETER_NFC_VL = "NFC VL";
        public const string PARAMETER_NFC_VR = "NFC VR";
        public const string PARAMETER_NFC_HL = "NFC HL";
        public const string PARAMETER_NFC_HR = "NFC HR";

        public const string PARAMETER_TREAD_VL = "Profil VL";
        public const string PARAMETER_TREAD_VR = "Profil VR";
        public const string PARAMETER_TREAD_HL = "Profil HL";
        public const string PARAMETER_TREAD_HR = "Profil HR";
        public const string PARAMETER_MANUFACTURER = "Hersteller";
        public const string PARAMETER_SIZE = "Größe";

        /// <summary>
        /// The parameters the tire type must have, with their kinds.
        /// </summary>
        private static readonly (string name, FTApiObjectTypeParameter.ParameterType type)[] TireParameters =
        {
            (PARAMETER_TREAD_VL, FTApiObjectTypeParameter.ParameterType.Number),
            (PARAMETER_TREAD_VR, FTApiObjectTypeParameter.ParameterType.Number),
            (PARAMETER_TREAD_HL, FTApiObjectTypeParameter.ParameterType.Number),
            (PARAMETER_TREAD_HR, FTApiObjectTypeParameter.ParameterType.Number),
            (PARAMETER_MANUFACTURER, FTApiObjectTypeParameter.ParameterType.List),
            (PARAMETER_SIZE, FTApiObjectTypeParameter.ParameterType.Text),
        };

        /// <summary>
        /// The tread depth parameters, one per wheel; the tire screen sets them through the wheel
        /// picker.
        /// </summary>
        public static readonly string[] TreadParameters = { PARAMETER_TREAD_VL, PARAMETER_TREAD_VR, PARAMETER_TREAD_HL, PARAMETER_TREAD_HR };

        public FTApiObjectType TireObjectType { get; set; }
        public FTApiObjectType CarObjectType { get; set; }
        public FTApiObjectType TireStorageObjectType { get; set; }

        /// <summary>
        /// The tire type's parameter of this name; null when the type or the parameter is unknown.
        /// </summary>
        public FTApiObjectTypeParameter TireParameter(string name) => TireObjectType?.Parameters?.FirstOrDefault(x => x.Name == name);

        /// <summary>
        /// The object's first parent of the given type; null without one or without the type.
        /// </summary>
        public static FTApiWorldObjectParent ParentOfType(FTApiWorldObject worldObject, FTApiObjectTypeShort type) =>
            type == null ? null : worldObject?.Parents?.FirstOrDefault(x => x.Type?.TypeId == type.TypeId);

        public static bool CheckTireObjectName(string name) => IsName(name, TIRE_OBJECT_NAME);

        private static bool IsName(string name, string expected) =>
            string.Equals(name?.Trim(), expected, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Finds the three types among the object types and loads them; the tire type gets the
        /// parameters it lacks. A failed request keeps what was known.
        /// </summary>
        public async Task RefreshAsync()
        {
            var types = await FTApiService.Instance.ObjectTypeList();
            if (types == null)
                return;

            TireObjectType = await LoadType(types, TIRE_OBJECT_NAME, TireObjectType);
            CarObjectType = await LoadType(types, CAR_OBJECT_NAME, CarObjectType);
            TireStorageObjectType = await LoadType(types, TIRE_STORAGE_OBJECT_NAME, TireStorageObjectType);

            if (TireObjectType != null && (App.Current as App)?.CurrentUser?.Type == FTApiUserInfo.TYPE_ADMIN
                && await AddParamsToTireObjectTypeIfNecessary(TireObjectType))
            {
                TireObjectType = await FTApiService.Instance.ObjectTypeInfo(TireObjectType.TypeId) ?? TireObjectType;
            }
        }

        /// <summary>
        /// The named type, loaded; null when there is none, the known one when loading failed.
        /// </summary>
        private static async Task<FTApiObjectType> LoadType(List<FTApiObjectTypeShort> types, string name, FTApiObjectType known)
        {
            var type = types.FirstOrDefault(x => IsName(x.Name, name));
            return type == null ? null : await FTApiService.Instance.ObjectTypeInfo(type.TypeId) ?? known;
        }

        /// <summary>
        /// Adds the tire parameters that the type lacks; answers whether it added any.
        /// </summary>
        public async Task<bool> AddParamsToTireObjectTypeIfNecessary(FTApiObjectType tireType)
        {
            if (tireType == null)
                return false;

            bool changed = false;
            foreach (var (name, type) in TireParameters)
            {
                if (tireType.Parameters?.Any(x => x.Name == name) == true)
                    continue;
                var data = type == FTApiObjectTypeParameter.ParameterType.List ? new FTApiDataCategory(null, null) : null;
                if (await FTApiService.Instance.ObjectTypeParameterNew(tireType.TypeId, name, type, data) != null)
                    changed = true;
            }
            return changed;
        }
    }
}
