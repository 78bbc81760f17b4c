using Xamarin.Forms;

namespace CombinedApp.Controls
{
    /// <summary>
    /// The app's search bar. It is a plain SearchBar so that pages can restyle it in one place;
    /// pages use only the SearchBar members and events.
    /// </summary>
    public class MgSearchBar : SearchBar
    {
    }
}
