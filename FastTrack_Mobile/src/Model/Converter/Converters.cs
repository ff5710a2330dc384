using System;
using System.Globalization;
using Xamarin.Forms;

namespace FastTrack_Mobile.Model.Converter
{
    /// <summary>
    /// True for a string that is not empty; Invert turns the answer around.
    /// </summary>
    public class StringVisibilityConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString()) != Invert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True for a value that is set; a bool counts as set when it is true. Invert turns the
    /// answer around.
    /// </summary>
    public class ObjectVisibilityConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ObjectValue.IsSet(value) != Invert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// ValidValue for a value that is set, InvalidValue otherwise; as a GridLength when the target
    /// is one.
    /// </summary>
    public class ObjectIntConverter : IValueConverter
    {
        public int ValidValue { get; set; }
        public int InvalidValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int result = ObjectValue.IsSet(value) ? ValidValue : InvalidValue;
            if (targetType == typeof(GridLength))
                return new GridLength(result);
            if (targetType == typeof(double))
                return (double)result;
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// ValidValue for a value that is set, InvalidValue otherwise.
    /// </summary>
    public class ObjectDoubleConverter : IValueConverter
    {
        public double ValidValue { get; set; }
        public double InvalidValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ObjectValue.IsSet(value) ? ValidValue : InvalidValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }

    internal static class ObjectValue
    {
        public static bool IsSet(object value)
        {
            if (value is bool b)
                return b;
            if (value is string s)
                return s.Length > 0;
            return value != null;
        }
    }
}
