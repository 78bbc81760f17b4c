using System;
using System.Globalization;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace CombinedApp.Converters
{
    /// <summary>
    /// Hands the ItemDraggingEventArgs of the list view's ItemDragging event on to the bound command unchanged
    /// (used as EventToCommandBehavior.EventArgsConverter).
    /// </summary>
    public class ItemDraggingEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as ItemDraggingEventArgs;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
