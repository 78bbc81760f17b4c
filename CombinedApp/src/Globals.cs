/*
 * Looks up a named app resource dictionary and swaps the merged theme dictionary to match the
 * device's requested light or dark appearance.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using CombinedApp.Themes;
using Prism;
using Prism.Ioc;
using CombinedApp.ViewModels;
using CombinedApp.Models;
using Prism.Navigation;

namespace CombinedApp
{
    /// <summary>
    /// helper class to set appwide vars 
    /// </summary>
    public static class Globals
    {
   
        public static ResourceDictionary ResourceDir => (Prism.PrismApplicationBase.Current.FindByName("globalResources") as ResourceDictionary);

        public static void SetTheme()
        {
            var curAppTheme = AppInfo.RequestedTheme;
            var resources = Application.Current.Resources.MergedDictionaries;
            if (resources != null)
            {
                // Clearing first leaves exactly one theme dictionary merged, so repeated calls
                // don't stack themes, though any other merged dictionaries are dropped too.
                resources.Clear();
                if (curAppTheme == AppTheme.Dark)
                {
                    resources.Add(new DarkTheme());
                }
                else
                {
                    // Any theme other than dark, including unspecified, falls back to light.
                    resources.Add(new LightTheme());
                }
       
            }
        }
    }
}
