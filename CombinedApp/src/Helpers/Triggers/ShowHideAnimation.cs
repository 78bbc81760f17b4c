/*
 * Trigger action that shows or hides an element by scaling and translating it. Show returns the
 * element to scale 1 at no offset. Hide shrinks it to 0 while moving it away. Each commits a 200
 * ms animation whose finished callback resets padding and height, which requires the element to be
 * a StackLayout.
 */
using System.Threading.Tasks;
using NLog;
using Xamarin.Forms;

namespace CombinedApp.Helpers.Triggers
{
    public class ShowHideAnimation : TriggerAction<VisualElement>
    {
        public enum AnimationAction { Show, Hide }
        public AnimationAction Action { get; set; }
        
        /// <summary>
        /// The logger is looked up on each access, named after the runtime type.
        /// </summary>
        protected ILogger Logger   => LogManager.GetLogger(GetType().Name);

        protected override async void Invoke(VisualElement sender)
        {
            if (sender == null) return;
            
            if (Action == AnimationAction.Show)
            {
                await ShowAnimation(sender);
            }
            else if (Action == AnimationAction.Hide)
            {
                await HideAnimation(sender);
            }
        }

        private async Task ShowAnimation(VisualElement myElement)
        {
            Logger.Debug($"Showing isVisible={myElement.IsVisible}"); 
            var animation = new Animation();
            // Show restores scale 1 and translates the element back to its own slot (no offset).
            animation.Add(0.0, 1.0, new Animation(async (v) =>
            {
                await Task.WhenAll(
                    myElement.ScaleTo(1, 250),
                    myElement.TranslateTo(0, 0, 250)
                );
            }, 0.0, 1.0));

            // Thickness(10, 15) sets 10 horizontal and 15 vertical padding, and a HeightRequest of
            // -1 returns the layout to automatic height.
            animation.Commit(myElement, "ChildAnimations", 16, 200, null, (finalVal, isCancelled) =>
            {
                var s = myElement as StackLayout;
                s!.Padding = new Thickness(10, 15);
                s.HeightRequest = -1;
            }, () => false);
        }

        private async Task HideAnimation(VisualElement myElement)
        {
            Logger.Debug($"Hiding isVisible={myElement.IsVisible}");
            var animation = new Animation();
            animation.Add(0.0, 1.0, new Animation(
                async (v) =>
                {
                    await Task.WhenAll(
                        myElement.ScaleTo(0, 250),
                        myElement.TranslateTo(myElement.X / 2, myElement.Y + myElement.Height * 1.50, 250)
                    );
                }, 0.0, 1.0));

            // Hiding collapses the layout with no padding and a HeightRequest of 0.
            animation.Commit(myElement, "ChildAnimations", 16, 200, null, (finalVal, isCancelled) =>
            {
                var s = myElement as StackLayout;
                s!.Padding = 0;
                s.HeightRequest = 0;
            }, () => false);
        }
    }
}
