// Stand-in for Syncfusion SfAccordion/AccordionItem (Syncfusion.Expander.XForms): plain Xamarin.Forms stack layouts; an item shows its header and, while expanded, its content.
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Accordion
{
    public enum ExpandMode { Single, Multiple, SingleOrNone, MultipleOrNone }

    public enum AnimationEasing { Linear, SinIn, SinOut, SinInOut, CubicIn, CubicOut, CubicInOut }

    /// <summary>
    /// Accordion items here are this layout's direct children, whereas Syncfusion's SfAccordion
    /// holds them in its Items collection.
    /// </summary>
    public class SfAccordion : StackLayout
    {
        public static readonly BindableProperty ExpandModeProperty = BindableProperty.Create(nameof(ExpandMode), typeof(ExpandMode), typeof(SfAccordion), ExpandMode.Single);
        public static readonly BindableProperty AnimationEasingProperty = BindableProperty.Create(nameof(AnimationEasing), typeof(AnimationEasing), typeof(SfAccordion), AnimationEasing.Linear);

        public ExpandMode ExpandMode { get => (ExpandMode)GetValue(ExpandModeProperty); set => SetValue(ExpandModeProperty, value); }
        public AnimationEasing AnimationEasing { get => (AnimationEasing)GetValue(AnimationEasingProperty); set => SetValue(AnimationEasingProperty, value); }

        public SfAccordion()
        {
            Spacing = 0;
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is AccordionItem item) item.PropertyChanged += OnItemPropertyChanged;
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            base.OnChildRemoved(child, oldLogicalIndex);
            if (child is AccordionItem item) item.PropertyChanged -= OnItemPropertyChanged;
        }

        // In the single modes, expanding one item collapses the others.
        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(AccordionItem.IsExpanded) || !((AccordionItem)sender).IsExpanded) return;
            if (ExpandMode != ExpandMode.Single && ExpandMode != ExpandMode.SingleOrNone) return;
            foreach (var other in Children.OfType<AccordionItem>().Where(i => i != sender)) other.IsExpanded = false;
        }
    }

    public class AccordionItem : StackLayout
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(AccordionItem), propertyChanged: OnHeaderChanged);
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(AccordionItem), propertyChanged: (b, o, n) => ((AccordionItem)b).Arrange());
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(AccordionItem), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((AccordionItem)b).Arrange());

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

        public AccordionItem()
        {
            Spacing = 0;
        }

        // A tap on the header expands or collapses the item.
        static void OnHeaderChanged(BindableObject b, object o, object n)
        {
            var item = (AccordionItem)b;
            (n as View)?.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => item.IsExpanded = !item.IsExpanded) });
            item.Arrange();
        }

        void Arrange()
        {
            Children.Clear();
            if (Header != null) Children.Add(Header);
            if (Content != null)
            {
                // Expanding or collapsing only flips Content.IsVisible, with no animation, so
                // AnimationEasing is stored but has no effect; Syncfusion's accordion animates the
                // change.
                Content.IsVisible = IsExpanded;
                Children.Add(Content);
            }
        }
    }
}
