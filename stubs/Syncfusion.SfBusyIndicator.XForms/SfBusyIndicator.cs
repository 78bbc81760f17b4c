// Stand-in for Syncfusion SfBusyIndicator (Syncfusion.SfBusyIndicator.XForms): a plain Xamarin.Forms view that holds the busy state and title.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes { Ball, Box, SingleCircle, DoubleCircle }

    /// <summary>
    /// Nothing is drawn and IsBusy only holds a value here, whereas Syncfusion's indicator shows
    /// its chosen animation while busy.
    /// </summary>
    public class SfBusyIndicator : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfBusyIndicator));
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationTypes), typeof(SfBusyIndicator), AnimationTypes.Ball);
        public static readonly BindableProperty ViewBoxWidthProperty = BindableProperty.Create(nameof(ViewBoxWidth), typeof(double), typeof(SfBusyIndicator), 0d);
        public static readonly BindableProperty ViewBoxHeightProperty = BindableProperty.Create(nameof(ViewBoxHeight), typeof(double), typeof(SfBusyIndicator), 0d);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfBusyIndicator), Color.Default);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public AnimationTypes AnimationType { get => (AnimationTypes)GetValue(AnimationTypeProperty); set => SetValue(AnimationTypeProperty, value); }
        public double ViewBoxWidth { get => (double)GetValue(ViewBoxWidthProperty); set => SetValue(ViewBoxWidthProperty, value); }
        public double ViewBoxHeight { get => (double)GetValue(ViewBoxHeightProperty); set => SetValue(ViewBoxHeightProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
    }
}
