// Stand-in for Syncfusion SfPopupLayout (Syncfusion.SfPopupLayout.XForms): a plain Xamarin.Forms ContentView; Show builds the popup's content from its template and marks it open, Accept/Decline run the footer buttons.
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AppearanceMode { OneButton, TwoButton }

    public class PopupStyle
    {
        public Color AcceptButtonBackgroundColor { get; set; } = Color.Default;
        public Color DeclineButtonBackgroundColor { get; set; } = Color.Default;
        public Color AcceptButtonTextColor { get; set; } = Color.Default;
        public Color DeclineButtonTextColor { get; set; } = Color.Default;
        public Color FooterBackgroundColor { get; set; } = Color.Default;
        public Color HeaderBackgroundColor { get; set; } = Color.Default;
        public Color HeaderTextColor { get; set; } = Color.Default;
        public Color BorderColor { get; set; } = Color.Default;
    }

    /// <summary>The popup window: header, content (from ContentTemplate) and footer buttons.</summary>
    public class PopupView : ContentView
    {
        public DataTemplate ContentTemplate { get; set; }
        public string HeaderTitle { get; set; }
        public bool ShowCloseButton { get; set; } = true;
        public AppearanceMode AppearanceMode { get; set; } = AppearanceMode.OneButton;
        public ICommand AcceptCommand { get; set; }
        public ICommand DeclineCommand { get; set; }
        public string AcceptButtonText { get; set; } = "ACCEPT";
        public string DeclineButtonText { get; set; } = "DECLINE";
        public PopupStyle PopupStyle { get; set; } = new PopupStyle();
    }

    public class SfPopupLayout : ContentView
    {
        /// <summary>The popup now open (the last one shown), or null once it is closed.</summary>
        public static SfPopupLayout Current { get; private set; }

        public PopupView PopupView { get; set; } = new PopupView();
        public bool IsOpen { get; private set; }

        public void Show(bool isFullScreen = false)
        {
            var content = PopupView.ContentTemplate?.CreateContent();
            PopupView.Content = content as View ?? (content as ViewCell)?.View;
            IsOpen = true;
            Current = this;
        }

        public void Dismiss()
        {
            IsOpen = false;
            if (Current == this) Current = null;
        }

        /// <summary>The accept button: runs AcceptCommand and closes the popup.</summary>
        public void Accept()
        {
            if (PopupView.AcceptCommand?.CanExecute(null) != false) PopupView.AcceptCommand?.Execute(null);
            Dismiss();
        }

        /// <summary>The decline button: runs DeclineCommand and closes the popup.</summary>
        public void Decline()
        {
            if (PopupView.DeclineCommand?.CanExecute(null) != false) PopupView.DeclineCommand?.Execute(null);
            Dismiss();
        }
    }
}

namespace Syncfusion.SfPopupLayout.XForms
{
    // The code imports this namespace but uses nothing in it; this type makes the namespace exist.
    public static class NamespaceMarker { }
}
