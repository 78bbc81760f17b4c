using System;
using System.Globalization;
using Xamarin.Forms;

namespace CombinedApp.Converters
{
    /// <summary>
    /// Hands the WebNavigatingEventArgs of the web view's Navigating event on to the bound command unchanged
    /// (used as EventToCommandBehavior.EventArgsConverter).
    /// </summary>
    public class WebViewNavigatingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as WebNavigatingEventArgs;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
