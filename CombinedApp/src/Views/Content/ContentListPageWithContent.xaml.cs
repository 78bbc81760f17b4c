/*
 * Builds the item visuals for a content list page in code: templates and a cell that nest a stack
 * of bound labels inside a background-coloured frame, inside a transparent outer frame that spaces
 * items apart. Colours come from resource dictionaries, looked up on the page first and then on
 * the running application. FindResource and FindStaticResource throw KeyNotFoundException when
 * neither dictionary has the key. The template factories resolve resources each time an item is
 * created, whereas CreateContentItemCell resolves them once, when it is called. Text and trigger
 * values are bound by property path on each item's binding context.
 */
using CombinedApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Content
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentListPageWithContent : ContentPage
    {
        public ContentListPageWithContent()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Builds a template with a single bold label bound to FormattedLabel, wrapped in the same
		/// two-frame layout used by the other item builders.
		/// </summary>
		private DataTemplate CreateItemTemplate()
		{
			// The factory lambda runs once per created item, so colour lookups happen then, not
			// when CreateItemTemplate is called.
			return new DataTemplate(() =>
			{
				var label = new Label
				{
					TextColor = GetResourceColor("FgTextColor"),
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center
				};
				label.SetBinding(Label.FormattedTextProperty, "FormattedLabel");

				var itemLayout = new StackLayout
				{
					BackgroundColor = GetResourceColor("ItemBgColor"),
					Padding = new Thickness(15, 20, 15, 20),
					Orientation = StackOrientation.Horizontal
				};
				itemLayout.Children.Add(label);

				var innerFrame = new Frame
				{
					BackgroundColor = GetResourceColor("ItemBgColor"),
					HasShadow = false,
					Padding = new Thickness(0),
					Content = itemLayout
				};

				// The outer frame's transparent padding forms the gap between items: 4 on the left
				// and right, and 2 above and below, so two stacked items sit 2 + 2 = 4 units
				// apart.
				return new Frame
				{
					BackgroundColor = Color.Transparent,
					Padding = new Thickness(4, 2, 4, 2),
					HasShadow = false,
					Content = innerFrame
				};
			});
		}

		/// <summary>
		/// Looks in the page's Resources first, then in the application's dictionary. The cast
		/// fails if the stored value is not a Color.
		/// </summary>
		private Color GetResourceColor(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return (Color)value;
			}
			return (Color)Application.Current.Resources[key];
		}

        private sealed partial class ContentItemTemplate {
            /// <summary>
            /// Ancestor objects searched in array order by FindResource. It must be non-null before
            /// LoadDataTemplate runs, because FindResource iterates it.
            /// </summary>
            internal object[] parentValues;
            
            
            /// <summary>
            /// Builds one item: an outer spacing frame, a card frame, and a horizontal row holding
            /// a 40x40 icon and a bold title.
            /// </summary>
            internal object LoadDataTemplate() {
                var outerFrame = new Frame();
                // Gives each created item its own name scope, so names registered inside it do not
                // collide across items.
                NameScope.SetNameScope(outerFrame, new NameScope());
                outerFrame.BackgroundColor = Color.Transparent;
                outerFrame.Padding = new Thickness(4, 2, 4, 2);
                outerFrame.HasShadow = false;
                
                var cardFrame = new Frame();
                cardFrame.BackgroundColor = (Color)FindResource("ItemBgColor");
                cardFrame.HasShadow = false;
                cardFrame.Padding = new Thickness(0);
                
                var row = new StackLayout();
                row.BackgroundColor = (Color)FindResource("ItemBgColor");
                row.Padding = new Thickness(15, 20, 15, 20);
                row.Orientation = StackOrientation.Horizontal;
                
                var icon = new Image();
                icon.WidthRequest = 40D;
                icon.HeightRequest = 40D;
                var iconSource = new FileImageSource();
                // The image file path comes from the item's IconPath property through the binding
                // on the source.
                iconSource.SetBinding(FileImageSource.FileProperty, new Binding("IconPath"));
                icon.Source = iconSource;
                row.Children.Add(icon);
                
                var title = new Label();
                title.TextColor = (Color)FindResource("FgTextColor");
                title.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                title.FontAttributes = FontAttributes.Bold;
                title.SetBinding(Label.FormattedTextProperty, new Binding("FormattedLabel"));
                title.VerticalOptions = LayoutOptions.Center;
                // The 10-unit left margin separates the title from the icon. The title is
                // vertically centred in the row.
                title.Margin = new Thickness(10, 0, 0, 0);
                row.Children.Add(title);
                
                cardFrame.Content = row;
                outerFrame.Content = cardFrame;
                return outerFrame;
            }
            
            /// <summary>
            /// Returns the first match walking parentValues in order, checking visual elements and
            /// applications alike, then falls back to Application.Current. For example, a key
            /// defined on both the first element and the application resolves to the element's
            /// value.
            /// </summary>
            private object FindResource(string key) {
                foreach (var parent in parentValues) {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementValue)) {
                        return elementValue;
                    }
                    if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out var applicationValue)) {
                        return applicationValue;
                    }
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var currentValue)) {
                    return currentValue;
                }
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
        
        private sealed partial class TemplateScope {
            internal object[] parentValues;
            internal ContentListPageWithContent root;
            
            public TemplateScope() {
            }
        }

        /// <summary>
        /// Heading cells show the item's Heading text in bold on the DisplayBgColor background,
        /// padded 10 units on every side.
        /// </summary>
        private DataTemplate CreateHeadingTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Heading");
                label.TextColor = (Color)FindStaticResource("FgTextColor");
                label.BackgroundColor = (Color)FindStaticResource("DisplayBgColor");
                label.FontSize = Device.GetNamedSize(NamedSize.Medium, label);
                label.FontAttributes = FontAttributes.Bold;
                label.Padding = new Thickness(10d);

                return new ViewCell { View = label };
            });
        }

        /// <summary>
        /// Searches the page, then the application, and throws if the key is in neither.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }

        /// <summary>
        /// Unlike the template builders, this builds one ViewCell immediately. Every FindResource
        /// call runs now, so a missing key throws from this method itself.
        /// </summary>
        private ViewCell CreateContentItemCell()
        {
            // While the bound IsInCurrentGuide matches the trigger value, the stack's background
            // switches from ItemBgColor to SuccessTint. It reverts when the condition stops
            // holding.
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
            // The second line shows the nested Package.SectorName path, in smaller, non-bold text
            // coloured SecondaryTitle.
            sectorLabel.SetBinding(Label.FormattedTextProperty, new Binding("Package.SectorName"));

            var content = new StackLayout
            {
                BackgroundColor = (Color)FindResource("ItemBgColor"),
                Padding = new Thickness(15, 20, 15, 20)
            };
            // The trigger is attached to the content stack, so only that stack's background
            // changes. The surrounding card frame keeps ItemBgColor.
            content.Triggers.Add(backgroundTrigger);
            content.Children.Add(titleLabel);
            content.Children.Add(sectorLabel);

            // Zero padding lets the stack fill the card frame edge to edge.
            var innerFrame = new Frame
            {
                BackgroundColor = (Color)FindResource("ItemBgColor"),
                HasShadow = false,
                Padding = new Thickness(0),
                Content = content
            };

            // This outer frame carries the same 4/2 spacing as the template-built items, so the
            // cell lines up with them.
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
