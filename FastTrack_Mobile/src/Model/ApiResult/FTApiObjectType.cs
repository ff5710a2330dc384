using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FastTrack_Mobile.Model.ApiResult
{
    public class FTApiObjectTypeShort
    {
        public long TypeId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Whether objects of this type can have child objects.
        /// </summary>
        public bool IsParentObject { get; set; }
    }

    public class FTApiObjectType : FTApiObjectTypeShort
    {
        public FTApiObjectTypeParameter[] Parameters { get; set; } = new FTApiObjectTypeParameter[0];
    }

    public class FTApiObjectTypeParameter
    {
        public enum ParameterType
        {
            Text,
            Number,
            List
        }

        public long ParameterId { get; set; }
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        /// <summary>
        /// For a list parameter: its entries as a JSON category tree.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// The entries of a list parameter; null when there are none or they cannot be read.
        /// </summary>
        public FTApiDataCategory ParseData()
        {
            if (string.IsNullOrWhiteSpace(Data))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<FTApiDataCategory>(Data);
            }
            catch (JsonException e)
            {
                Console.WriteLine(e);
                return null;
            }
        }
    }

    /// <summary>
    /// A named group of list entries and of further groups; the root has no name.
    /// </summary>
    public class FTApiDataCategory
    {
        public FTApiDataCategory(string name, IEnumerable<string> values)
        {
            Name = name;
            if (values != null)
                Values.AddRange(values);
        }

        public string Name { get; set; }
        public List<string> Values { get; set; } = new List<string>();
        public List<FTApiDataCategory> SubCategories { get; set; } = new List<FTApiDataCategory>();
    }
}
