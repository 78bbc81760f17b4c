/*
 * Gets the input method service from the current MainActivity and hides the soft keyboard from
 * that window's root view, or forces it to show there.
 */
using Android.Content;
using Android.Views.InputMethods;
using CombinedApp.Interfaces;

namespace CombinedApp.Droid.Services
{
    /// <summary>
    /// Shows or hides the soft keyboard of the main activity's window.
    /// </summary>
    public class KeyboardManager : IKeyboardManager
    {
        public void DismissKeyboard()
        {
            var activity = MainActivity.Instance;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            // When the service cannot be obtained, nothing happens and no error is raised.
            inputMethodManager?.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }

        public void ShowKeyboard()
        {
            var activity = MainActivity.Instance;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager?.ShowSoftInput(activity.Window.DecorView, ShowFlags.Forced);
        }
    }
}
