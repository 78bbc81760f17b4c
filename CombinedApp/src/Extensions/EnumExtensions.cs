/*
 * Returns a value's [Description] text, falling back to its ToString name; it is meant for enum
 * members, because it looks up a field named after the value.
 */
using System.ComponentModel;

namespace CombinedApp.Extensions
{
    public static class EnumExtensions
    {
        public static string DescriptionAttr<T>(this T source)
        {
            var fi = source.GetType().GetField(source.ToString());

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;

            return source.ToString(); 
        }
    }
}
