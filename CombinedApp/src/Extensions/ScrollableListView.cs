/*
 * ListView that, whenever an item is selected, animates a scroll that centres the selected item in
 * view.
 */
using Xamarin.Forms;

namespace CombinedApp.Extensions
{
    public class ScrollableListView : ListView
    {
        /// <summary>
        /// Attached bindable property that defaults to true and binds two-way.
        /// </summary>
        public static BindableProperty AutoScroll =
            BindableProperty.CreateAttached("AutoScroll", typeof(bool), typeof(ScrollableListView), true, BindingMode.TwoWay);

        public ScrollableListView()
        {
            ItemSelected += (sender, e) => { ScrollTo(SelectedItem, ScrollToPosition.Center, true); };
        }
    }
}
