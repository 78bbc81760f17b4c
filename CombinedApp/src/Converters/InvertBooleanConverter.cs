using System;
using System.Globalization;
using Xamarin.Forms;

namespace CombinedApp.Converters
{
    /// <summary>
    /// Turns true into false and false into true, e.g. to show a view while a flag is off.
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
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
}
