using System;
using System.Globalization;
using Xamarin.Forms;

namespace CombinedApp.Converters
{
    /// <summary>
    /// Lets XAML set an Easing by name (e.g. Easing="SinOut") on the trigger actions.
    /// </summary>
    public class EasingConverter : TypeConverter
    {
        public override bool CanConvertFrom(Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFromInvariantString(string value)
        {
            return new EasingTypeConverter().ConvertFromInvariantString(value);
        }
    }
}
