using Xamarin.Forms;

namespace CombinedApp.Controls
{
    /// <summary>
    /// The web view that shows guide content and calculators. It is a plain WebView, so the
    /// Android zoom settings of Xamarin.Forms' platform configuration apply to it.
    /// </summary>
    public class HorizonWebView : WebView
    {
    }
}
