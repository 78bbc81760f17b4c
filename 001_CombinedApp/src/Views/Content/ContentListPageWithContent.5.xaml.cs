using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Content
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/Content/ContentListPageWithContent.xaml")]
    public partial class ContentListPageWithContent : ContentPage
    {
        public ContentListPageWithContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks in the page's own resources first, then the application's, so a page-level key
        /// overrides an app-wide one. A key found in neither throws rather than returning null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }

        private ViewCell CreateContentItemCell()
        {
            // Targets the StackLayout, so when IsInCurrentGuide matches, its BackgroundColor
            // changes from ItemBgColor to SuccessTint. When the binding stops matching,
            // ItemBgColor comes back.
            var backgroundTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsInCurrentGuide"),
                Value = "True"
            };
            backgroundTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = FindResource("SuccessTint")
            });

            // Each cast throws if the resource exists but is not a Color.
            var titleLabel = new Label
            {
                TextColor = (Color)FindResource("PrimaryTitle"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            titleLabel.SetBinding(Label.FormattedTextProperty, new Binding("FormattedLabel"));

            var sectorLabel = new Label
            {
                TextColor = (Color)FindResource("SecondaryTitle"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.None
            };
            sectorLabel.SetBinding(Label.FormattedTextProperty, new Binding("Package.SectorName"));

            var content = new StackLayout
            {
                BackgroundColor = (Color)FindResource("ItemBgColor"),
                Padding = new Thickness(15, 20, 15, 20)
            };
            content.Triggers.Add(backgroundTrigger);
            content.Children.Add(titleLabel);
            content.Children.Add(sectorLabel);

            // The inner frame has zero padding, so the StackLayout fills it and the tint covers
            // the whole card.
            var innerFrame = new Frame
            {
                BackgroundColor = (Color)FindResource("ItemBgColor"),
                HasShadow = false,
                Padding = new Thickness(0),
                Content = content
            };

            // The transparent 4/2 padding leaves a visible gap between neighbouring cards.
            var outerFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(4, 2, 4, 2),
                HasShadow = false,
                Content = innerFrame
            };

            return new ViewCell
            {
                View = outerFrame
            };
        }
    }
}
