/*
 * Builds the item views for a package list on a Xamarin.Forms page that uses a Syncfusion
 * SfListView: one template for each row and one for the right-swipe area. Each row is built in
 * code, and its bindings drive which status icons show. Colours, a converter and the icon font
 * family are looked up first in the page's resources and then in the application's. The swipe
 * template is a nested class that holds the page, so it can reach the same resources and the
 * page-level delete command.
 */
using CombinedApp.Resources;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.Package
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPackagePage : ContentPage
    {
        /// <summary>
        /// Sets the list's row template and right-swipe template, both as factory delegates, so
        /// each item gets its own fresh view tree.
        /// </summary>
        public SelectPackagePage()
        {
            // Must run first, because it creates the listView field that the next two lines assign
            // to.
            InitializeComponent();
            listView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            // The nested template needs the page to resolve resources and the "PageRoot" element,
            // so root is set before the delegate is handed over.
            listView.RightSwipeTemplate = new DataTemplate(new DeleteItemTemplate { root = this }.LoadDataTemplate);
        }

        /// <summary>
        /// Row factory; the returned outer Frame is the root of one list item, and every binding on
        /// it resolves against that item's binding context.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var itemBgColor = (Color)FindTemplateResource("ItemBgColor");
            var successColor = (Color)FindTemplateResource("Success");
            var disabledFgColor = (Color)FindTemplateResource("DisabledFgColor");
            var primaryTitle = (Color)FindTemplateResource("PrimaryTitle");
            var secondaryTitle = (Color)FindTemplateResource("SecondaryTitle");
            // Resources are fetched once per row here; a missing key falls through to the
            // application dictionary lookup in FindTemplateResource.
            var invertBoolean = (IValueConverter)FindTemplateResource("InvertBooleanConverter");

            var currentIcon = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true,
                Source = CreateIconSource(successColor, "\uE810")
            };
            // Visible by default and hidden only when IsCurrentGuide equals false, so a null or
            // missing property leaves the icon shown.
            var currentTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsCurrentGuide"),
                Value = false
            };
            currentTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            currentIcon.Triggers.Add(currentTrigger);

            var lockIconCurrent = new Image
            {
                StyleId = "lockIconCurrent",
                Source = CreateIconSource(successColor, "\uE823")
            };
            // Shown only when IsUnlocked is false, via the inverting converter; unlockIconCurrent
            // below takes the opposite case, so one of the pair shows at a time.
            lockIconCurrent.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked", converter: invertBoolean));

            var unlockIconCurrent = new Image
            {
                StyleId = "unlockIconCurrent",
                Source = CreateIconSource(successColor, "\uF13E")
            };
            unlockIconCurrent.SetBinding(VisualElement.IsVisibleProperty, "IsUnlocked");

            // Success-coloured lock pair for the current guide; otherLockPanel holds the same pair
            // in the disabled colour for other guides.
            var currentLockPanel = new StackLayout();
            currentLockPanel.SetBinding(VisualElement.IsVisibleProperty, "IsCurrentGuide");
            currentLockPanel.Children.Add(lockIconCurrent);
            currentLockPanel.Children.Add(unlockIconCurrent);

            var lockIcon = new Image
            {
                StyleId = "lockIcon",
                Source = CreateIconSource(disabledFgColor, "\uE823")
            };
            lockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked", converter: invertBoolean));

            var unlockIcon = new Image
            {
                StyleId = "unlockIcon",
                Source = CreateIconSource(disabledFgColor, "\uF13E")
            };
            unlockIcon.SetBinding(VisualElement.IsVisibleProperty, "IsUnlocked");

            var otherLockPanel = new StackLayout();
            otherLockPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCurrentGuide", converter: invertBoolean));
            otherLockPanel.Children.Add(lockIcon);
            otherLockPanel.Children.Add(unlockIcon);

            // Lock icons appear only for secure guides. Example: IsSecureGuide true,
            // IsCurrentGuide false, IsUnlocked false hides currentIcon and currentLockPanel and
            // shows lockIcon in DisabledFgColor.
            var securePanel = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            securePanel.SetBinding(VisualElement.IsVisibleProperty, "IsSecureGuide");
            securePanel.Children.Add(currentLockPanel);
            securePanel.Children.Add(otherLockPanel);

            var statusPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 0, 0)
            };
            // Column 0 is the 40-unit status column defined on itemGrid below.
            Grid.SetColumn(statusPanel, 0);
            statusPanel.Children.Add(currentIcon);
            statusPanel.Children.Add(securePanel);

            var sectorLabel = new Label
            {
                TextColor = primaryTitle,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            sectorLabel.SetBinding(Label.TextProperty, "SectorName");

            var organisationLabel = new Label { TextColor = secondaryTitle };
            // Dotted path reads OrganisationName from the item's AppSite object.
            organisationLabel.SetBinding(Label.TextProperty, "AppSite.OrganisationName");

            var versionCaption = new Span { TextColor = secondaryTitle };
            // Binds to the localised caption string itself rather than the item, so a caption X is
            // shown as "X:" ahead of the item's Version.
            versionCaption.SetBinding(Span.TextProperty, new Binding(".", stringFormat: "{0}:", source: AppResources.Version));
            var versionValue = new Span { TextColor = primaryTitle };
            versionValue.SetBinding(Span.TextProperty, "Version");
            var versionText = new FormattedString();
            versionText.Spans.Add(versionCaption);
            versionText.Spans.Add(versionValue);
            var versionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FormattedText = versionText
            };

            var publishedCaption = new Span { TextColor = secondaryTitle };
            publishedCaption.SetBinding(Span.TextProperty, new Binding(".", stringFormat: "{0}:", source: AppResources.Published));
            var publishedValue = new Span { TextColor = primaryTitle };
            publishedValue.SetBinding(Span.TextProperty, "LastPublishHumanised");
            var publishedText = new FormattedString();
            publishedText.Spans.Add(publishedCaption);
            publishedText.Spans.Add(publishedValue);
            var publishedLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FormattedText = publishedText
            };

            var detailsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };
            detailsRow.Children.Add(versionLabel);
            detailsRow.Children.Add(publishedLabel);

            var infoPanel = new StackLayout
            {
                BackgroundColor = itemBgColor,
                Padding = new Thickness(15, 15, 15, 15)
            };
            // itemGrid has no row definitions, so row 0 is its only row; the info panel fills the
            // star-width middle column.
            Grid.SetRow(infoPanel, 0);
            Grid.SetColumn(infoPanel, 1);
            infoPanel.Children.Add(sectorLabel);
            infoPanel.Children.Add(organisationLabel);
            infoPanel.Children.Add(detailsRow);

            var dragHandle = new Image
            {
                Source = CreateIconSource(Color.LightGray, "\uF0C9")
            };
            var dragHandleGrid = new Grid { Padding = new Thickness(0, 0, 20, 0) };
            dragHandleGrid.Children.Add(dragHandle);

            // Syncfusion drag handle tied to this page's list, so dragging the handle reorders
            // items in that list.
            var dragIndicator = new DragIndicatorView
            {
                ListView = this.FindByName<SfListView>("listView"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Content = dragHandleGrid
            };
            Grid.SetColumn(dragIndicator, 2);
            Grid.SetRow(dragIndicator, 0);

            var itemGrid = new Grid();
            // Fixed 40-unit status column, a star column taking the rest of the width, and a fixed
            // 50-unit column for the drag handle.
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            itemGrid.Children.Add(statusPanel);
            itemGrid.Children.Add(infoPanel);
            itemGrid.Children.Add(dragIndicator);

            var innerFrame = new Frame
            {
                BackgroundColor = itemBgColor,
                HasShadow = false,
                Padding = new Thickness(0),
                Content = itemGrid
            };

            // Transparent outer frame with 4 and 2 unit padding gives the spacing between rows
            // around the coloured inner frame.
            var outerFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(4, 2, 4, 2),
                HasShadow = false,
                Content = innerFrame
            };

            // Each row gets its own name scope, so the same four names can be registered once per
            // item without colliding across rows.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(outerFrame, nameScope);
            nameScope.RegisterName("lockIconCurrent", lockIconCurrent);
            nameScope.RegisterName("unlockIconCurrent", unlockIconCurrent);
            nameScope.RegisterName("lockIcon", lockIcon);
            nameScope.RegisterName("unlockIcon", unlockIcon);

            return outerFrame;
        }

        /// <summary>
        /// Builds a 30-unit font glyph image in the given colour, using the font family resource,
        /// for the row's icons.
        /// </summary>
        private FontImageSource CreateIconSource(Color color, string glyph)
        {
            return new FontImageSource
            {
                Color = color,
                Size = 30,
                FontFamily = (string)FindTemplateResource("FontelloFontFamily"),
                Glyph = glyph
            };
        }

        /// <summary>
        /// Page resources win over application resources; when Resources is null or lacks the key,
        /// the application dictionary indexer is used, and it throws if the key is absent there
        /// too.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Factory for the swipe area revealed on a right swipe; it has no base class, so it reads
        /// resources through root.
        /// </summary>
        private sealed class DeleteItemTemplate
        {
            internal SelectPackagePage root;

            internal object LoadDataTemplate()
            {
                var layout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var deleteArea = new Grid
                {
                    BackgroundColor = (Color)FindResource("Danger"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var deleteTap = new TapGestureRecognizer();
                // The command is resolved on the binding context of the page element named
                // "PageRoot", not on the swiped item, so every row uses the page's
                // OnDeleteClickedCommand.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OnDeleteClickedCommand", source: root?.FindByName<Element>("PageRoot")));
                // Passes the swiped item's own binding context as the command parameter, so the
                // command learns which item to act on.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteArea.GestureRecognizers.Add(deleteTap);

                var iconGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                // Fixed 35 by 35 image holding a 25-unit glyph, centred in the Danger-coloured
                // area.
                var deleteIcon = new Image
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 35,
                    WidthRequest = 35,
                    Source = new FontImageSource
                    {
                        Color = (Color)FindResource("ControlFgColor"),
                        Size = 25,
                        FontFamily = (string)FindResource("FontelloFontFamily"),
                        Glyph = "\uF1F8"
                    }
                };

                iconGrid.Children.Add(deleteIcon);
                deleteArea.Children.Add(iconGrid);
                layout.Children.Add(deleteArea);
                return layout;
            }

            /// <summary>
            /// Same lookup order as the page's FindTemplateResource, with a null root falling
            /// straight through to the application resources.
            /// </summary>
            private object FindResource(string key)
            {
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
