/*
 * Trigger action that fades an element's Opacity from StartOpacity to EndOpacity over Length ms.
 */
using CombinedApp.Converters;
using Xamarin.Forms;

namespace CombinedApp.Helpers.Triggers
{
    public class OpacityTransform : TriggerAction<VisualElement>
    {
        private Animation _animation;
        
        public OpacityTransform () {
            StartOpacity = 0.0;
            EndOpacity = 0.0;
            Length = 250;
            Easing = Easing.SinOut;
        }
 
        public double StartOpacity { get; set; }
        public double EndOpacity { get; set; }
        public uint Length { get; set; }
        
        [TypeConverter(typeof(EasingConverter))]
        public Easing Easing { get; set; }
 
        protected override async void Invoke(VisualElement visual) {
            // Easing is applied on the inner animation, and its finished callback clears the
            // _animation field.
            _animation = new Animation(
                d =>
                {
                    visual.Opacity = d;
                },
                StartOpacity, EndOpacity, Easing,
                () => { _animation = null; }
            );
            
            // Commit passes no easing or finished callback of its own, so the easing set above is
            // the one used.
            _animation.Commit(visual, "OpacityAnim", 16,
                Length, null, null);
        }
    }
}
