/*
 * Trigger action that animates an element's HeightRequest from StartHeight to EndHeight over
 * Length ms with the given easing.
 */
using CombinedApp.Converters;
using Xamarin.Forms;

namespace CombinedApp.Helpers.Triggers
{
    public class HeightTransform : TriggerAction<VisualElement>
    {
        private Animation _animation;

        /// <summary>
        /// Both heights default to 0, so a trigger that leaves them unset produces no visible
        /// change.
        /// </summary>
        public HeightTransform()
        {
            StartHeight = 0;
            EndHeight = 0;
            Length = 250;
            Easing = Easing.SinOut;
        }

        public int StartHeight { get; set; }
        public int EndHeight { get; set; }
        public uint Length { get; set; }

        [TypeConverter(typeof(EasingConverter))]
        public Easing Easing { get; set; }

        protected override async void Invoke(VisualElement visual)
        {
            // App.IsAnimating is shared app-wide: while it is set, any further HeightTransform
            // invocation is dropped, and only the completion callback clears it.
            if (App.IsAnimating) return;
            App.IsAnimating = true;
            
            _animation = new Animation(
                d => { visual.HeightRequest = d;},
                StartHeight, EndHeight);
            
            // Frames are 16 ms apart, and the repeat callback returns false so the animation runs
            // once.
            _animation.Commit(visual, "HideAnimation", 16, Length, Easing,
                (v, c) => AnimationComplete(v, c),
                () => false);
        }
        
        private void AnimationComplete(double v, bool c)
        {
            App.IsAnimating = false;
        }
    }
}
