/*
 * Trigger action that either starts a one-shot scale pulse on an element or cancels that element's
 * animations, depending on Action.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CombinedApp.Helpers.Triggers
{
    public class PulseAnimation : TriggerAction<VisualElement>
    {
        public enum AnimationAction
        {
            Start,
            Stop
        }
        
        public AnimationAction Action { get; set; }
        
        protected override async void Invoke(VisualElement sender)
        {
            if(sender == null) return;
            
            if(Action == AnimationAction.Start)
                await PerformAnimation(sender);
            
            if(Action == AnimationAction.Stop)
                CancelAnimation(sender);
        }

        private async Task PerformAnimation(VisualElement myElement)
        {
            var animation = new Animation();
            // Scale starts at 1.25 and bounces down to 1 over the 750 ms committed below.
            animation.Add(0.0, 1.0, new Animation((v) => myElement.Scale = v, 1.25, 1.0, Easing.BounceOut, null));
            animation.Commit(myElement, "ChildAnimations", 16, 750, null, null, () => false);
        }

        private void CancelAnimation(VisualElement myElement)
        {
            // CancelAnimations stops every animation running on the element, not only the pulse.
            myElement.CancelAnimations();
        }
    }
}
