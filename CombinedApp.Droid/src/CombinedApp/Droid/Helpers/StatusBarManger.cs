/*
 * Sets the status bar colour from a hex string such as "#FF0000", using Color.ParseColor.
 */
using Android.Graphics;
using CombinedApp.Interfaces;

namespace CombinedApp.Droid.Helpers
{
    class StatusBarManger : IStatusBarManager
    {
        public void SetStatusBarColor(string hexCol)
        {
            var activity = MainActivity.Instance;
            activity.Window.SetStatusBarColor(Color.ParseColor(hexCol));
        }
    }
}
