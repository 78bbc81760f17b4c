// Stand-in for the popup layout's Android renderer (Syncfusion.SfPopupLayout.Android): Init marks the renderer
// registered; the popup itself is the plain Xamarin.Forms view of the XForms stand-in.
namespace Syncfusion.XForms.Android.PopupLayout
{
    public class SfPopupLayoutRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
