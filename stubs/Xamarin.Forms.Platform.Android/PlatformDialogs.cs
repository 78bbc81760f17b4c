// Stand-in for the Xamarin.Forms Android alert and action-sheet presenters (Xamarin.Forms.Platform.Android): each
// page alert (Page.DisplayAlert) and action sheet (Page.DisplayActionSheet) is recorded here and answered from a
// queue a test fills. An empty alert queue answers false (the cancel button); an empty action-sheet queue answers
// the cancel button's text.
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class PlatformDialogs
    {
        static readonly object Subscriber = new object();

        /// <summary>Every alert shown, in order (Title, Message, Accept, Cancel).</summary>
        public static readonly List<AlertArguments> Alerts = new List<AlertArguments>();

        /// <summary>Every action sheet shown, in order (Title, Cancel, Destruction, Buttons).</summary>
        public static readonly List<ActionSheetArguments> ActionSheets = new List<ActionSheetArguments>();

        /// <summary>Answers for the next alerts: true presses Accept, false presses Cancel.</summary>
        public static readonly ConcurrentQueue<bool> AlertAnswers = new ConcurrentQueue<bool>();

        /// <summary>Answers for the next action sheets: the text of the button pressed.</summary>
        public static readonly ConcurrentQueue<string> ActionSheetAnswers = new ConcurrentQueue<string>();

        internal static void Subscribe()
        {
            // Each start subscribes afresh: a test host may have cleared MessagingCenter's subscribers since.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName);

            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, arguments) =>
            {
                lock (Alerts)
                    Alerts.Add(arguments);
                arguments.SetResult(AlertAnswers.TryDequeue(out var answer) && answer);
            });

            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, arguments) =>
            {
                lock (ActionSheets)
                    ActionSheets.Add(arguments);
                arguments.SetResult(ActionSheetAnswers.TryDequeue(out var answer) ? answer : arguments.Cancel);
            });
        }
    }
}
