using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using CombinedApp.Droid;
using Xamarin.Forms;

namespace CombinedApp.Example
{
    /// <summary>
    /// Does the phone's part: launches MainActivity as the launcher would, runs its lifecycle, waits for
    /// the start navigation to settle and prints the page that is showing.
    /// </summary>
    public static class Program
    {
        static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(20);
        static readonly TimeSpan Settled = TimeSpan.FromSeconds(1);

        public static async Task<int> Main()
        {
            var instrumentation = new Instrumentation();
            var launch = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            var activity = (MainActivity)instrumentation.NewActivity(typeof(MainActivity), launch);
            instrumentation.CallActivityOnCreate(activity, new Bundle());
            instrumentation.CallActivityOnStart(activity);
            instrumentation.CallActivityOnResume(activity);

            var page = await WaitForStartPage(activity);
            if (page == null)
            {
                Console.WriteLine("No page is showing.");
                return 1;
            }

            Console.WriteLine("Page: " + page.GetType().Name);
            if (Property(page.BindingContext, "Title") is string title && title.Length > 0)
                Console.WriteLine("Title: " + title);
            if (Property(Property(page.BindingContext, "CurrentItem"), "Title") is string itemTitle)
                Console.WriteLine("Current item: " + itemTitle);
            return 0;
        }

        /// <summary>The page on screen once it has stayed the same for a second.</summary>
        static async Task<Page> WaitForStartPage(MainActivity activity)
        {
            Page page = null;
            var stableSince = DateTime.UtcNow;
            var giveUp = DateTime.UtcNow + StartTimeout;
            while (DateTime.UtcNow < giveUp)
            {
                var current = Leaf(activity.ShownPage);
                if (current != page)
                {
                    page = current;
                    stableSince = DateTime.UtcNow;
                }
                else if (page != null && DateTime.UtcNow - stableSince >= Settled)
                    break;
                await Task.Delay(100);
            }
            return page;
        }

        /// <summary>The page a container shows: a navigation stack's top, a tab's current page, a drawer's detail.</summary>
        static Page Leaf(Page page) => page switch
        {
            NavigationPage navigation => Leaf(navigation.CurrentPage),
            TabbedPage tabs => Leaf(tabs.CurrentPage),
            FlyoutPage flyout => Leaf(flyout.Detail),
            _ => page
        };

        static object Property(object source, string name) => source?.GetType().GetProperty(name)?.GetValue(source);
    }
}
