using System;
using System.Globalization;
using Xamarin.Forms;

namespace CombinedApp.Converters
{
    /// <summary>
    /// Passes the tapped item (not the event args) to the bound command.
    /// </summary>
    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ItemTappedEventArgs)?.Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
