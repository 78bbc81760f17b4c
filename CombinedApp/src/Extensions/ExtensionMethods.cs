/*
 * Formats a Xamarin.Forms color as #RRGGBB, dropping alpha, for example R=1, G=0.5, B=0 gives
 * #FF7F00.
 */
using Xamarin.Forms;

namespace CombinedApp.Extensions
{
    public static class ExtensionMethods
    {
        public static string GetHexString(this Color color)
        {
            int r = (int)(color.R * 255);
            int g = (int)(color.G * 255);
            int b = (int)(color.B * 255);

            return $"#{r:X2}{g:X2}{b:X2}";
        }
    }
}
