/*
 * Builds the row shown for each guide item in the list, and does it three separate ways that
 * produce nearly the same tree. Each tree is a transparent outer Frame holding an item-coloured
 * Frame with a two-column Grid: sector name, organisation name, version and publish time on the
 * left, and a stack of status icons on the right. The nested GuideRowTemplate resolves resources
 * and named references by searching its parentValues array before the application dictionary. The
 * page's LoadDataTemplate looks in the page's own Resources and then the application's, while
 * CreateGuideRowTemplate reads only the application dictionary. Every builder attaches a fresh
 * NameScope to the frame it returns, so names such as grid and lockIcon are unique only within one
 * row, and resource values are read once when a row is built.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CombinedApp.Views.MO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoGuideListPage : ContentPage
    {
        /// <summary>
        /// Loads the page's XAML-declared content.
        /// </summary>
        public MoGuideListPage()
        {
            InitializeComponent();
        }

        private sealed partial class GuideRowTemplate
        {
            /// <summary>
            /// Objects searched in array order by FindResource and FindReference, so when several
            /// entries hold the same key or name, the earlier entry wins. It must be assigned
            /// before LoadDataTemplate runs, because a null array makes both lookups throw at their
            /// foreach.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds one row and returns its root Frame as object. The elements that get names are
            /// created first so they can be registered in the row's scope before they are
            /// configured. The tree is then assembled from the inside out, and the outer frame is
            /// returned last.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var outerFrame = new Frame();
                var rowFrame = new Frame();
                var grid = new Grid();
                var selectionImage = new Image();
                var lockIcon = new Image();
                var unlockIcon = new Image();

                // Each call makes its own scope and attaches it to the outer frame, so two rows
                // can each hold an element named grid without clashing.
                var nameScope = new NameScope();
                NameScope.SetNameScope(outerFrame, nameScope);
                RegisterName(nameScope, "grid", grid);
                RegisterName(nameScope, "selectionImage", selectionImage);
                RegisterName(nameScope, "lockIcon", lockIcon);
                RegisterName(nameScope, "unlockIcon", unlockIcon);

                // Thickness(4, 2, 4, 2) gives 4 units on the left and right and 2 on the top and
                // bottom, which keeps a small gap between neighbouring rows.
                outerFrame.BackgroundColor = Color.Transparent;
                outerFrame.Padding = new Thickness(4, 2, 4, 2);
                outerFrame.HasShadow = false;

                // FindResource throws KeyNotFoundException if ItemBgColor is in neither
                // parentValues nor the application dictionary. The cast also fails if the value it
                // finds isn't a Color.
                rowFrame.BackgroundColor = (Color)FindResource("ItemBgColor");
                rowFrame.HasShadow = false;
                rowFrame.Padding = new Thickness(0);

                // Column 0 takes all the width left after column 1 is sized to its icons. For
                // example, on a 400-wide row, a 30-size icon with its 10 right margin leaves the
                // details roughly 400 minus 40, less the grid's column spacing.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var detailsLayout = new StackLayout();
                Grid.SetColumn(detailsLayout, 0);
                detailsLayout.BackgroundColor = (Color)FindResource("ItemBgColor");
                detailsLayout.Padding = new Thickness(15, 15, 15, 15);

                var sectorLabel = new Label();
                // The path is relative, so it resolves against whatever BindingContext the row
                // receives.
                sectorLabel.SetBinding(Label.TextProperty, new Binding("SectorName"));
                sectorLabel.TextColor = (Color)FindResource("PrimaryTitle");
                // GetNamedSize returns the platform's Medium label size, so the exact number
                // differs between device platforms.
                sectorLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                sectorLabel.FontAttributes = FontAttributes.Bold;
                detailsLayout.Children.Add(sectorLabel);

                var siteLabel = new Label();
                // Unlike the other bindings, this one's source is the element registered as
                // PageRoot. The text therefore comes from that element's
                // BindingContext.Site.OrganisationName and is the same on every row. FindReference
                // runs at build time and throws if no scope in parentValues holds the name.
                siteLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Site.OrganisationName", source: FindReference("PageRoot")));
                siteLabel.TextColor = (Color)FindResource("SecondaryTitle");
                detailsLayout.Children.Add(siteLabel);

                var infoLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill
                };

                var versionLabel = new Label { HorizontalOptions = LayoutOptions.Start };
                var versionText = new FormattedString();
                // The caption span is fixed text and the value span is bound, so a Version of 3
                // displays as "Version: 3".
                var versionCaption = new Span { Text = "Version: " };
                versionCaption.TextColor = (Color)FindResource("SecondaryTitle");
                versionText.Spans.Add(versionCaption);
                var versionValue = new Span();
                versionValue.SetBinding(Span.TextProperty, new Binding("Version"));
                versionValue.TextColor = (Color)FindResource("SecondaryTitle");
                versionText.Spans.Add(versionValue);
                versionLabel.FormattedText = versionText;
                infoLayout.Children.Add(versionLabel);

                // EndAndExpand lets this label take the spare width of the horizontal stack and
                // sit at its end. The publish time is pushed to the right while the version stays
                // at the start.
                var publishedLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                var publishedText = new FormattedString();
                var publishedCaption = new Span { Text = "Published: " };
                publishedCaption.TextColor = (Color)FindResource("SecondaryTitle");
                publishedText.Spans.Add(publishedCaption);
                var publishedValue = new Span();
                publishedValue.SetBinding(Span.TextProperty, new Binding("LastPublishHumanised"));
                publishedValue.TextColor = (Color)FindResource("SecondaryTitle");
                publishedText.Spans.Add(publishedValue);
                publishedLabel.FormattedText = publishedText;
                infoLayout.Children.Add(publishedLabel);

                detailsLayout.Children.Add(infoLayout);
                grid.Children.Add(detailsLayout);

                var statusLayout = new StackLayout();
                Grid.SetColumn(statusLayout, 1);
                statusLayout.Orientation = StackOrientation.Vertical;
                statusLayout.VerticalOptions = LayoutOptions.Center;
                statusLayout.BackgroundColor = (Color)FindResource("ItemBgColor");

                // The selection icon is visible from the start and has no binding of its own.
                // Because it is registered as selectionImage, it can be found by name in the row's
                // scope.
                selectionImage.IsVisible = true;
                selectionImage.Margin = new Thickness(0, 0, 10, 0);
                selectionImage.Source = CreateIcon((Color)FindResource("Success"), "\uE810");
                statusLayout.Children.Add(selectionImage);

                var secureLayout = new StackLayout();
                // The whole lock/unlock pair is hidden unless the item's IsSecureGuide is true, so
                // the icons' own visibility bindings only matter while that holds.
                secureLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSecureGuide"));

                lockIcon.Margin = new Thickness(0, 0, 10, 0);
                // lockIcon's visibility goes through the InvertBooleanConverter resource, while
                // unlockIcon binds IsUnlocked directly. Both icons use the same glyph and differ
                // only in colour: LightGray here against the Success resource.
                lockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked", converter: (IValueConverter)FindResource("InvertBooleanConverter")));
                lockIcon.Source = CreateIcon(Color.LightGray, "\uE823");
                secureLayout.Children.Add(lockIcon);

                unlockIcon.Margin = new Thickness(0, 0, 10, 0);
                unlockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked"));
                unlockIcon.Source = CreateIcon((Color)FindResource("Success"), "\uE823");
                secureLayout.Children.Add(unlockIcon);

                statusLayout.Children.Add(secureLayout);
                grid.Children.Add(statusLayout);

                // Assembly order: the grid goes into the item-coloured frame, and that frame goes
                // into the transparent outer frame, which also owns the name scope.
                rowFrame.Content = grid;
                outerFrame.Content = rowFrame;
                return outerFrame;
            }

            /// <summary>
            /// Makes a new 30-size font icon from the given colour and glyph. The font family comes
            /// from the FontelloFontFamily resource, which is resolved again on every call.
            /// </summary>
            private FontImageSource CreateIcon(Color color, string glyph)
            {
                return new FontImageSource
                {
                    Color = color,
                    Size = 30,
                    FontFamily = (string)FindResource("FontelloFontFamily"),
                    Glyph = glyph
                };
            }

            /// <summary>
            /// Registers the element in the row scope and copies the name into StyleId only when
            /// StyleId is unset, so a StyleId that is already set is kept.
            /// </summary>
            private static void RegisterName(INameScope scope, string name, Element element)
            {
                scope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            /// <summary>
            /// Lookup order is each VisualElement in parentValues in array order, then the
            /// application dictionary, and otherwise KeyNotFoundException. For example, if
            /// parentValues holds a page and then a list that both define PrimaryTitle, the page's
            /// value is returned. Entries that aren't VisualElements are skipped.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object value in parentValues)
                {
                    if (value is VisualElement element && element.Resources.TryGetValue(key, out object resource))
                    {
                        return resource;
                    }
                }

                // Application.Current is null-checked, so with no current application the lookup
                // falls through to the throw.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appResource))
                {
                    return appResource;
                }

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Returns the first object with the given name from the name scopes of the
            /// BindableObjects in parentValues, in array order. Objects without a scope are skipped
            /// through the null-conditional call, and a name found nowhere throws
            /// KeyNotFoundException.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (object value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        object found = scope?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }

                throw new KeyNotFoundException($"Can not find the object referenced by `{name}`");
            }
        }

		/// <summary>
		/// Builds the same row tree as GuideRowTemplate.LoadDataTemplate, but declares every
		/// element, span and icon source up front and resolves resources through GetStaticResource
		/// on the page. Its selection icon is LightGray, where the nested builder and
		/// CreateGuideRowTemplate use the Success colour.
		/// </summary>
		internal object LoadDataTemplate ()
		{
			var rootFrame = new Frame ();
			var guideFrame = new Frame ();
			var grid = new Grid ();
			var detailsLayout = new StackLayout ();
			var sectorLabel = new Label ();
			var organisationLabel = new Label ();
			var infoLayout = new StackLayout ();
			var versionLabel = new Label ();
			var versionText = new FormattedString ();
			var versionCaptionSpan = new Span ();
			var versionValueSpan = new Span ();
			var publishedLabel = new Label ();
			var publishedText = new FormattedString ();
			var publishedCaptionSpan = new Span ();
			var publishedValueSpan = new Span ();
			var guideIcons = new StackLayout ();
			var selectionImage = new Image ();
			var selectionImageSource = new FontImageSource ();
			var secureGuideIcons = new StackLayout ();
			var guideLockImage = new Image ();
			var lockImageSource = new FontImageSource ();
			var guideUnLockImage = new Image ();
			var unlockImageSource = new FontImageSource ();

			// A fresh scope is created per call on the root frame. Each of the four named elements
			// gets its name as StyleId only if it has none.
			var nameScope = new Xamarin.Forms.Internals.NameScope ();
			Xamarin.Forms.Internals.NameScope.SetNameScope (rootFrame, nameScope);
			((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName ("grid", grid);
			if (grid.StyleId == null) grid.StyleId = "grid";
			((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName ("selectionImage", selectionImage);
			if (selectionImage.StyleId == null) selectionImage.StyleId = "selectionImage";
			((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName ("lockIcon", guideLockImage);
			if (guideLockImage.StyleId == null) guideLockImage.StyleId = "lockIcon";
			((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName ("unlockIcon", guideUnLockImage);
			if (guideUnLockImage.StyleId == null) guideUnLockImage.StyleId = "unlockIcon";

			rootFrame.BackgroundColor = Color.Transparent;
			rootFrame.Padding = new Thickness (4, 2, 4, 2);
			rootFrame.HasShadow = false;

			guideFrame.BackgroundColor = (Color)GetStaticResource ("ItemBgColor");
			guideFrame.HasShadow = false;
			guideFrame.Padding = new Thickness (0);

			// new GridLength(1, GridUnitType.Star) is the same single star share as the
			// GridLength.Star used by the other builders.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

			Grid.SetColumn (detailsLayout, 0);
			detailsLayout.BackgroundColor = (Color)GetStaticResource ("ItemBgColor");
			detailsLayout.Padding = new Thickness (15, 15, 15, 15);

			sectorLabel.SetBinding (Label.TextProperty, new Binding ("SectorName"));
			sectorLabel.TextColor = (Color)GetStaticResource ("PrimaryTitle");
			sectorLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label));
			sectorLabel.FontAttributes = FontAttributes.Bold;
			detailsLayout.Children.Add (sectorLabel);

			// The source is the PageRoot member itself, with no name lookup, so the organisation
			// text follows that element's BindingContext rather than the row's.
			organisationLabel.SetBinding (Label.TextProperty, new Binding ("BindingContext.Site.OrganisationName", source: PageRoot));
			organisationLabel.TextColor = (Color)GetStaticResource ("SecondaryTitle");
			detailsLayout.Children.Add (organisationLabel);

			infoLayout.Orientation = StackOrientation.Horizontal;
			infoLayout.HorizontalOptions = LayoutOptions.Fill;

			versionLabel.HorizontalOptions = LayoutOptions.Start;
			versionCaptionSpan.Text = "Version: ";
			versionCaptionSpan.TextColor = (Color)GetStaticResource ("SecondaryTitle");
			versionText.Spans.Add (versionCaptionSpan);
			versionValueSpan.SetBinding (Span.TextProperty, new Binding ("Version"));
			versionValueSpan.TextColor = (Color)GetStaticResource ("SecondaryTitle");
			versionText.Spans.Add (versionValueSpan);
			versionLabel.FormattedText = versionText;
			infoLayout.Children.Add (versionLabel);

			publishedLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
			publishedCaptionSpan.Text = "Published: ";
			publishedCaptionSpan.TextColor = (Color)GetStaticResource ("SecondaryTitle");
			publishedText.Spans.Add (publishedCaptionSpan);
			publishedValueSpan.SetBinding (Span.TextProperty, new Binding ("LastPublishHumanised"));
			publishedValueSpan.TextColor = (Color)GetStaticResource ("SecondaryTitle");
			publishedText.Spans.Add (publishedValueSpan);
			publishedLabel.FormattedText = publishedText;
			infoLayout.Children.Add (publishedLabel);

			detailsLayout.Children.Add (infoLayout);
			grid.Children.Add (detailsLayout);

			Grid.SetColumn (guideIcons, 1);
			guideIcons.Orientation = StackOrientation.Vertical;
			guideIcons.VerticalOptions = LayoutOptions.Center;
			guideIcons.BackgroundColor = (Color)GetStaticResource ("ItemBgColor");

			selectionImage.IsVisible = true;
			selectionImage.Margin = new Thickness (0, 0, 10, 0);
			selectionImageSource.Color = Color.LightGray;
			selectionImageSource.Size = 30;
			selectionImageSource.FontFamily = (string)GetStaticResource ("FontelloFontFamily");
			selectionImageSource.Glyph = "\uE810";
			selectionImage.Source = selectionImageSource;
			guideIcons.Children.Add (selectionImage);

			// Hidden unless the item's IsSecureGuide is true, so neither lock icon shows for
			// guides that aren't secure.
			secureGuideIcons.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsSecureGuide"));

			guideLockImage.Margin = new Thickness (0, 0, 10, 0);
			// The lock icon's visibility goes through the InvertBooleanConverter resource, while
			// the unlock icon at the next step binds IsUnlocked directly. Both icons share the
			// same glyph and differ only in colour.
			guideLockImage.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsUnlocked", converter: (IValueConverter)GetStaticResource ("InvertBooleanConverter")));
			lockImageSource.Color = Color.LightGray;
			lockImageSource.Size = 30;
			lockImageSource.FontFamily = (string)GetStaticResource ("FontelloFontFamily");
			lockImageSource.Glyph = "\uE823";
			guideLockImage.Source = lockImageSource;
			secureGuideIcons.Children.Add (guideLockImage);

			guideUnLockImage.Margin = new Thickness (0, 0, 10, 0);
			guideUnLockImage.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsUnlocked"));
			unlockImageSource.Color = (Color)GetStaticResource ("Success");
			unlockImageSource.Size = 30;
			unlockImageSource.FontFamily = (string)GetStaticResource ("FontelloFontFamily");
			unlockImageSource.Glyph = "\uE823";
			guideUnLockImage.Source = unlockImageSource;
			secureGuideIcons.Children.Add (guideUnLockImage);

			guideIcons.Children.Add (secureGuideIcons);
			grid.Children.Add (guideIcons);

			guideFrame.Content = grid;
			rootFrame.Content = guideFrame;
			return rootFrame;
		}

		/// <summary>
		/// Checks the page's own Resources first, then the application's, and throws
		/// KeyNotFoundException if neither has the key. A page-level definition therefore overrides
		/// an application one with the same key.
		/// </summary>
		private object GetStaticResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out value))
				return value;
			throw new KeyNotFoundException ($"StaticResource not found for key {key}");
		}

        /// <summary>
        /// Returns a DataTemplate whose factory builds a fresh row each time it is invoked, so
        /// every row gets new elements and its own name scope. Resources come only from
        /// Application.Current.Resources through its indexer, with no page-level step. A page
        /// resource therefore can't override them, and each lookup needs Application.Current to be
        /// set.
        /// </summary>
        public object CreateGuideRowTemplate() => new DataTemplate(() =>
        {
            var grid = new Grid();
            Frame frame = new Frame();
            Frame holderFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(4, 2, 4, 2),
                HasShadow = false,
                Content = frame
            };

            var nameScope = new NameScope();
            NameScope.SetNameScope(holderFrame, nameScope);
            ((INameScope)nameScope).RegisterName("grid", grid);
            if (grid.StyleId == null)
                grid.StyleId = "grid";

            frame.BackgroundColor = (Color)Application.Current.Resources["ItemBgColor"];
            frame.HasShadow = false;
            frame.Padding = new Thickness(0);

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var detailsLayout = new StackLayout
            {
                Padding = new Thickness(15, 15, 15, 15),
                BackgroundColor = (Color)Application.Current.Resources["ItemBgColor"]
            };
            Grid.SetColumn(detailsLayout, 0);

            var lblSectorName = new Label
            {
                TextColor = (Color)Application.Current.Resources["PrimaryTitle"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            lblSectorName.SetBinding(Label.TextProperty, new Binding("SectorName"));

            detailsLayout.Children.Add(lblSectorName);


            var lblOrg = new Label
            {
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            // FindByName runs inside the factory, so the page's name scope is searched again each
            // time a row is built rather than once for the template.
            lblOrg.SetBinding(Label.TextProperty, new Binding { Source = FindByName("PageRoot"), Path = "BindingContext.Site.OrganisationName" });
            detailsLayout.Children.Add(lblOrg);

            var infoLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };

            var versionLabel = new Label { HorizontalOptions = LayoutOptions.Start };

            var versionCaptionSpan = new Span
            {
                Text = "Version: ",
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            var versionValueSpan = new Span
            {
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            // A binding with only Path set in an object initializer is equivalent to the new
            // Binding("Version") used by the other builders.
            versionValueSpan.SetBinding(Span.TextProperty, new Binding { Path = "Version" });
            var versionText = new FormattedString();
            versionText.Spans.Add(versionCaptionSpan);
            versionText.Spans.Add(versionValueSpan);
            versionLabel.FormattedText = versionText;
            infoLayout.Children.Add(versionLabel);

            var publishedLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            var publishedCaptionSpan = new Span
            {
                Text = "Published: ",
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            var publishedValueSpan = new Span
            {
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            publishedValueSpan.SetBinding(Span.TextProperty, new Binding { Path = "LastPublishHumanised" });
            var publishedText = new FormattedString();
            publishedText.Spans.Add(publishedCaptionSpan);
            publishedText.Spans.Add(publishedValueSpan);
            publishedLabel.FormattedText = publishedText;
            infoLayout.Children.Add(publishedLabel);
            detailsLayout.Children.Add(infoLayout);

            // No background colour is set on this stack, unlike the icon stacks in the other
            // builders, which use ItemBgColor.
            var iconsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(iconsLayout, 1);

            var selectionImage = new Image
            {
                IsVisible = true,
                Margin = new Thickness(0, 0, 10, 0),
                Source = new FontImageSource
                {
                    Color = (Color)Application.Current.Resources["Success"],
                    Size = 30,
                    FontFamily = (string)Application.Current.Resources["FontelloFontFamily"],
                    Glyph = "\uE810"
                }
            };
            ((INameScope)nameScope).RegisterName("selectionImage", selectionImage);
            // Names are registered as each element is created rather than all up front, still into
            // the scope already attached to holderFrame.
            if (selectionImage.StyleId == null)
                selectionImage.StyleId = "selectionImage";
            iconsLayout.Children.Add(selectionImage);

            var stkLockIcons = new StackLayout();
            stkLockIcons.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsSecureGuide" });

            // The lock icon here uses the Primary resource colour, where the other builders use
            // LightGray.
            var lockIcon = new Image
            {
                Margin = new Thickness(0, 0, 10, 0),
                Source = new FontImageSource
                {
                    Color = (Color)Application.Current.Resources["Primary"],
                    Size = 30,
                    FontFamily = (string)Application.Current.Resources["FontelloFontFamily"],
                    Glyph = "\uE823"
                }
            };
            // As in the other builders, lock visibility passes IsUnlocked through the
            // InvertBooleanConverter resource, while the unlock icon binds it directly.
            lockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsUnlocked", Converter = (IValueConverter)Application.Current.Resources["InvertBooleanConverter"] });
            ((INameScope)nameScope).RegisterName("lockIcon", lockIcon);
            if (lockIcon.StyleId == null)
                lockIcon.StyleId = "lockIcon";
            stkLockIcons.Children.Add(lockIcon);

            var unlockIcon = new Image
            {
                Margin = new Thickness(0, 0, 10, 0),
                Source = new FontImageSource
                {
                    Color = (Color)Application.Current.Resources["Success"],
                    Size = 30,
                    FontFamily = (string)Application.Current.Resources["FontelloFontFamily"],
                    Glyph = "\uE823"
                }
            };
            unlockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsUnlocked" });
            ((INameScope)nameScope).RegisterName("unlockIcon", unlockIcon);
            if (unlockIcon.StyleId == null)
                unlockIcon.StyleId = "unlockIcon";
            stkLockIcons.Children.Add(unlockIcon);
            iconsLayout.Children.Add(stkLockIcons);


            // Columns were fixed earlier by Grid.SetColumn, so the order of these two adds doesn't
            // change where the children are placed.
            grid.Children.Add(detailsLayout);
            grid.Children.Add(iconsLayout);

            frame.Content = grid;
            // Returns holderFrame rather than the grid because it owns the row's name scope and
            // wraps the item-coloured frame.
            return holderFrame;
        });
    }
}
