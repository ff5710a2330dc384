using System;
using System.Collections.Generic;
using CalneZa.Model;
using Xamarin.Forms;

namespace FastTrack_Mobile.ViewModel.Base
{
    /// <summary>
    /// One row of a list; title and subtitle are worked out from the row's value.
    /// </summary>
    public class TextItemViewModel : DSNavigationViewModel
    {
        public TextItemViewModel(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public Func<object, string> TitleFunc { get; set; }
        public Func<object, string> SubtitleFunc { get; set; }

        public string Title => TitleFunc?.Invoke(Value);
        public string Subtitle => SubtitleFunc?.Invoke(Value);

        /// <summary>
        /// Whether the row shows its options button.
        /// </summary>
        public bool HasOptions { get; set; }

        public ImageSource AccessoryImageSource { get; set; }
    }

    /// <summary>
    /// A section of a grouped list: its rows, with a title and subtitle worked out from them.
    /// </summary>
    public class GroupItemViewModel<T> : List<T>
    {
        public Func<object, string> TitleFunc { get; set; }
        public Func<object, string> SubtitleFunc { get; set; }

        public string Title => TitleFunc?.Invoke(this);
        public string Subtitle => SubtitleFunc?.Invoke(this);
    }
}
