using System;
using System.Globalization;
using Xamarin.Forms;

namespace CombinedApp.Converters
{
    /// <summary>
    /// Gives a checked row (true) a lighter shade of the item background, and an unchecked row
    /// the item background itself. A Color value is lightened directly.
    /// </summary>
    public class LightenColorConverter : IValueConverter
    {
        public double Amount { get; set; } = 0.1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color color)
                return color.AddLuminosity(Amount);

            var background = parameter is Color p ? p
                : Application.Current != null && Application.Current.Resources.TryGetValue("ItemBgColor", out var bg) && bg is Color c ? c : Color.White;
            return value is bool isChecked && isChecked ? background.AddLuminosity(Amount) : background;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
