using System;
using System.Globalization;
using Xamarin.Forms;

namespace CombinedApp.Converters
{
    /// <summary>
    /// Colours a drug title from the css class the guide gives it (PackageRow.TitleCss):
    /// red, amber and green classes take the theme's Danger, Warning and Success colours;
    /// anything else keeps the normal text colour.
    /// </summary>
    public class CssClassToDrugColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var css = (value as string ?? string.Empty).ToLowerInvariant();
            if (css.Contains("red"))
                return GetColor("Danger");
            if (css.Contains("amber") || css.Contains("orange") || css.Contains("yellow"))
                return GetColor("Warning");
            if (css.Contains("green"))
                return GetColor("Success");
            return GetColor("FgTextColor");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static Color GetColor(string key)
        {
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var color) && color is Color c ? c : Color.Default;
        }
    }
}
