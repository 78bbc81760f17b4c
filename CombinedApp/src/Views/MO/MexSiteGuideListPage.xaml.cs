/*
 * Builds a Xamarin.Forms list page for site guides and, in code, the visual tree of one list row.
 * The constructor loads the XAML, lets Prism attach a view model as the BindingContext, blanks the
 * back-button title and keeps iOS content inside the safe area. Three LoadDataTemplate methods
 * build the same layout: a two-column grid with the item's SectorName, Version and
 * LastPublishHumanised on the left, and a selection glyph plus lock and unlock glyphs on the
 * right, wrapped in two frames. They differ in how they reach the page for the organisation text,
 * where they look up resources, and a few colors. Each returns the outer frame with a new name
 * scope that holds grid, selectionImage, lockIcon and unlockIcon.
 */
using CombinedApp.DAL.Entities;
using CombinedApp.Resources;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;
using VisualElement = Xamarin.Forms.VisualElement;

namespace CombinedApp.Views.MO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MexSiteGuideListPage : ContentPage
    {
        /// <summary>
        /// Builds the page from its XAML, then has Prism locate and attach a view model as
        /// BindingContext; the rows' organisation text reads BindingContext.Site from that view
        /// model.
        /// </summary>
        public MexSiteGuideListPage()
        {
            InitializeComponent();
            ViewModelLocator.SetAutowireViewModel(this, true);
            // The title is a single space, so the back button of a page pushed on top of this one
            // shows no visible text in place of this page's title.
            NavigationPage.SetBackButtonTitle(this, " ");
            // On iOS, keeps the page content inside the safe-area insets rather than under the
            // status bar or home indicator.
            On<iOS>().SetUseSafeArea(true);
        }

		private sealed partial class SiteGuideItemTemplate
		{
			/// <summary>
			/// Builds one row and returns its outer frame; every call makes a new tree, so no
			/// control is shared between rows. All resources come from the application dictionary
			/// through GetResource. The organisation binding finds the page by ancestor search, so
			/// it resolves only once the row sits inside a MexSiteGuideListPage.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				var sectorLabel = new Label {
					TextColor = (Color)GetResource ("PrimaryTitle"),
					FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
					FontAttributes = FontAttributes.Bold,
				};
				// SectorName, like Version and LastPublishHumanised below, is read from the row's
				// own item.
				sectorLabel.SetBinding (Label.TextProperty, "SectorName");

				var organisationLabel = new Label {
					TextColor = (Color)GetResource ("SecondaryTitle"),
				};
				// The path starts at the page's BindingContext rather than the row item, so every
				// row shows the same Site.OrganisationName. FindAncestor walks up the visual
				// parents until it meets a MexSiteGuideListPage and stays unresolved until then.
				organisationLabel.SetBinding (Label.TextProperty, new Binding ("BindingContext.Site.OrganisationName", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (MexSiteGuideListPage))));

				var versionCaptionSpan = new Span {
					TextColor = (Color)GetResource ("SecondaryTitle"),
				};
				// Path "." binds to the source string itself and stringFormat appends a colon, so
				// a resource text of Version shows as Version:. The source is fixed, so this span
				// ignores the row item.
				versionCaptionSpan.SetBinding (Span.TextProperty, new Binding (".", source: AppResources.Version, stringFormat: "{0}:"));

				var versionSpan = new Span {
					TextColor = (Color)GetResource ("PrimaryTitle"),
				};
				versionSpan.SetBinding (Span.TextProperty, "Version");

				// The caption and value spans render as one run of text, for example Version:
				// followed by the item's Version.
				var versionLabel = new Label {
					HorizontalOptions = LayoutOptions.Start,
					FormattedText = new FormattedString {
						Spans = { versionCaptionSpan, versionSpan },
					},
				};

				var publishedCaptionSpan = new Span {
					TextColor = (Color)GetResource ("SecondaryTitle"),
				};
				publishedCaptionSpan.SetBinding (Span.TextProperty, new Binding (".", source: AppResources.Published, stringFormat: "{0}:"));

				var publishedSpan = new Span {
					TextColor = (Color)GetResource ("PrimaryTitle"),
				};
				publishedSpan.SetBinding (Span.TextProperty, "LastPublishHumanised");

				// EndAndExpand gives this label the rest of the horizontal stack and puts it at
				// the right end, so version and published text sit at opposite edges.
				var publishedLabel = new Label {
					HorizontalOptions = LayoutOptions.EndAndExpand,
					FormattedText = new FormattedString {
						Spans = { publishedCaptionSpan, publishedSpan },
					},
				};

				var infoLayout = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.Fill,
					Children = { versionLabel, publishedLabel },
				};

				// Left column: sector, organisation and the version/published line, stacked on the
				// item background with 15 units of padding on every side.
				var detailsLayout = new StackLayout {
					BackgroundColor = (Color)GetResource ("ItemBgColor"),
					Padding = new Thickness (15, 15, 15, 15),
					Children = { sectorLabel, organisationLabel, infoLayout },
				};
				// Column 0 is the Star column, so the details take whatever width the icon column
				// leaves.
				Grid.SetColumn (detailsLayout, 0);

				// IsVisible starts as true and nothing here binds it, so this glyph appears in
				// every row in the Success color. The glyph code is looked up in the font named by
				// the FontelloFontFamily resource.
				var selectionImage = new Image {
					IsVisible = true,
					Margin = new Thickness (0, 0, 10, 0),
					Source = new FontImageSource {
						Color = (Color)GetResource ("Success"),
						Size = 30,
						FontFamily = (string)GetResource ("FontelloFontFamily"),
						Glyph = "\uE810",
					},
				};

				var lockIcon = new Image {
					Margin = new Thickness (0, 0, 10, 0),
				};
				// Visibility is IsUnlocked passed through the InvertBooleanConverter resource.
				// unlockIcon binds IsUnlocked directly. Both icons use the same glyph and differ
				// only in color, light gray here.
				lockIcon.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsUnlocked", converter: (IValueConverter)GetResource ("InvertBooleanConverter")));
				lockIcon.Source = new FontImageSource {
					Color = Color.LightGray,
					Size = 30,
					FontFamily = (string)GetResource ("FontelloFontFamily"),
					Glyph = "\uE823",
				};

				var unlockIcon = new Image {
					Margin = new Thickness (0, 0, 10, 0),
				};
				// Direct binding: when IsUnlocked is true, this Success-colored copy of the glyph
				// is shown.
				unlockIcon.SetBinding (VisualElement.IsVisibleProperty, "IsUnlocked");
				unlockIcon.Source = new FontImageSource {
					Color = (Color)GetResource ("Success"),
					Size = 30,
					FontFamily = (string)GetResource ("FontelloFontFamily"),
					Glyph = "\uE823",
				};

				var secureGuideLayout = new StackLayout ();
				// When the item's IsSecureGuide is false, this container hides both lock icons
				// whatever IsUnlocked holds, so those two bindings only matter for secure guides.
				secureGuideLayout.SetBinding (VisualElement.IsVisibleProperty, "IsSecureGuide");
				secureGuideLayout.Children.Add (lockIcon);
				secureGuideLayout.Children.Add (unlockIcon);

				// Right column: the selection glyph above the secure-guide icons, centred
				// vertically in the row.
				var iconLayout = new StackLayout {
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = (Color)GetResource ("ItemBgColor"),
					Children = { selectionImage, secureGuideLayout },
				};
				Grid.SetColumn (iconLayout, 1);

				// Column 1 is Auto and sized to the icons. Column 0 is Star and gets the remaining
				// width.
				var grid = new Grid {
					ColumnDefinitions = {
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto },
					},
				};
				// Each child's column comes from the Grid.SetColumn calls above, so the order in
				// which children are added does not set their placement.
				grid.Children.Add (detailsLayout);
				grid.Children.Add (iconLayout);

				// The inner frame carries the item background with zero padding, so the grid fills
				// it edge to edge.
				var innerFrame = new Frame {
					BackgroundColor = (Color)GetResource ("ItemBgColor"),
					HasShadow = false,
					Padding = new Thickness (0),
					Content = grid,
				};

				// The outer frame is transparent with 4 units of horizontal and 2 of vertical
				// padding. Two stacked rows are therefore 2 + 2 = 4 units apart.
				var root = new Frame {
					BackgroundColor = Color.Transparent,
					Padding = new Thickness (4, 2, 4, 2),
					HasShadow = false,
					Content = innerFrame,
				};

				// Each call creates its own scope, so every row registers the same four names once
				// without clashing with other rows.
				Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope ();
				Xamarin.Forms.Internals.NameScope.SetNameScope (root, nameScope);
				nameScope.RegisterName ("grid", grid);
				// StyleId takes the registered name only if nothing set one already, so the
				// element also carries its name.
				if (grid.StyleId == null) grid.StyleId = "grid";
				nameScope.RegisterName ("selectionImage", selectionImage);
				if (selectionImage.StyleId == null) selectionImage.StyleId = "selectionImage";
				nameScope.RegisterName ("lockIcon", lockIcon);
				if (lockIcon.StyleId == null) lockIcon.StyleId = "lockIcon";
				nameScope.RegisterName ("unlockIcon", unlockIcon);
				if (unlockIcon.StyleId == null) unlockIcon.StyleId = "unlockIcon";
				return root;
			}

			/// <summary>
			/// Plain indexer lookup on the application dictionary. A missing key throws
			/// KeyNotFoundException, and a value of the wrong type fails at the caller's cast.
			/// Every key used above must exist there with a matching type, and Application.Current
			/// must be set.
			/// </summary>
			static object GetResource (string key)
			{
				return Application.Current.Resources [key];
			}
		}

        private sealed partial class SiteGuideRowTemplate
        {
            /// <summary>
            /// Objects searched in order for resources and named elements. It must be assigned
            /// before LoadDataTemplate, because FindResource and FindReference both enumerate it.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds the same row step by step through FindResource and FindReference. It differs
            /// from SiteGuideItemTemplate in two ways: the selection glyph is light gray, and the
            /// page comes from the name PageRoot instead of an ancestor search.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var outerFrame = new Frame();
                var innerFrame = new Frame();
                var grid = new Grid();
                var selectionImage = new Image();
                var lockIcon = new Image();
                var unlockIcon = new Image();

                // The scope is attached to the outer frame and filled before the elements are
                // configured. This works because all four elements were created just above.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(outerFrame, nameScope);
                nameScope.RegisterName("grid", grid);
                if (grid.StyleId == null)
                    grid.StyleId = "grid";
                nameScope.RegisterName("selectionImage", selectionImage);
                if (selectionImage.StyleId == null)
                    selectionImage.StyleId = "selectionImage";
                nameScope.RegisterName("lockIcon", lockIcon);
                if (lockIcon.StyleId == null)
                    lockIcon.StyleId = "lockIcon";
                nameScope.RegisterName("unlockIcon", unlockIcon);
                if (unlockIcon.StyleId == null)
                    unlockIcon.StyleId = "unlockIcon";

                outerFrame.BackgroundColor = Color.Transparent;
                outerFrame.Padding = new Thickness(4, 2, 4, 2);
                outerFrame.HasShadow = false;

                // FindResource checks parentValues before the application, so a dictionary on an
                // enclosing element overrides an application entry with the same key.
                innerFrame.BackgroundColor = (Color)FindResource("ItemBgColor");
                innerFrame.HasShadow = false;
                innerFrame.Padding = new Thickness(0);

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var detailsLayout = new StackLayout();
                Grid.SetColumn(detailsLayout, 0);
                detailsLayout.BackgroundColor = (Color)FindResource("ItemBgColor");
                detailsLayout.Padding = new Thickness(15, 15, 15, 15);

                var sectorLabel = new Label();
                sectorLabel.SetBinding(Label.TextProperty, new Binding("SectorName"));
                sectorLabel.TextColor = (Color)FindResource("PrimaryTitle");
                sectorLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                sectorLabel.FontAttributes = FontAttributes.Bold;
                detailsLayout.Children.Add(sectorLabel);

                var organisationLabel = new Label();
                // The source is found by the name PageRoot in a name scope reachable from
                // parentValues, so it is fixed when the row is built. If no scope knows the name,
                // FindReference throws and no row is returned.
                organisationLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Site.OrganisationName", source: FindReference("PageRoot")));
                organisationLabel.TextColor = (Color)FindResource("SecondaryTitle");
                detailsLayout.Children.Add(organisationLabel);

                var infoLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill
                };

                var versionLabel = new Label { HorizontalOptions = LayoutOptions.Start };
                var versionText = new FormattedString();
                var versionCaptionSpan = new Span();
                // Same technique as the other caption: the AppResources string itself is formatted
                // with a trailing colon.
                versionCaptionSpan.SetBinding(Span.TextProperty, new Binding(".", source: AppResources.Version, stringFormat: "{0}:"));
                versionCaptionSpan.TextColor = (Color)FindResource("SecondaryTitle");
                versionText.Spans.Add(versionCaptionSpan);
                var versionValueSpan = new Span();
                versionValueSpan.SetBinding(Span.TextProperty, new Binding("Version"));
                versionValueSpan.TextColor = (Color)FindResource("PrimaryTitle");
                versionText.Spans.Add(versionValueSpan);
                versionLabel.FormattedText = versionText;
                infoLayout.Children.Add(versionLabel);

                var publishedLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                var publishedText = new FormattedString();
                var publishedCaptionSpan = new Span();
                publishedCaptionSpan.SetBinding(Span.TextProperty, new Binding(".", source: AppResources.Published, stringFormat: "{0}:"));
                publishedCaptionSpan.TextColor = (Color)FindResource("SecondaryTitle");
                publishedText.Spans.Add(publishedCaptionSpan);
                var publishedValueSpan = new Span();
                publishedValueSpan.SetBinding(Span.TextProperty, new Binding("LastPublishHumanised"));
                publishedValueSpan.TextColor = (Color)FindResource("PrimaryTitle");
                publishedText.Spans.Add(publishedValueSpan);
                publishedLabel.FormattedText = publishedText;
                infoLayout.Children.Add(publishedLabel);

                detailsLayout.Children.Add(infoLayout);
                grid.Children.Add(detailsLayout);

                var iconsLayout = new StackLayout();
                Grid.SetColumn(iconsLayout, 1);
                iconsLayout.Orientation = StackOrientation.Vertical;
                iconsLayout.VerticalOptions = LayoutOptions.Center;
                iconsLayout.BackgroundColor = (Color)FindResource("ItemBgColor");

                selectionImage.IsVisible = true;
                selectionImage.Margin = new Thickness(0, 0, 10, 0);
                // Light gray here, while the other two layouts use the Success resource for this
                // glyph.
                var selectionGlyph = new FontImageSource
                {
                    Color = Color.LightGray,
                    Size = 30,
                    FontFamily = (string)FindResource("FontelloFontFamily"),
                    Glyph = "\uE810"
                };
                selectionImage.Source = selectionGlyph;
                iconsLayout.Children.Add(selectionImage);

                var secureLayout = new StackLayout();
                // Hides both lock icons when IsSecureGuide is false, as in the other layouts.
                secureLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSecureGuide"));

                lockIcon.Margin = new Thickness(0, 0, 10, 0);
                lockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked", converter: (IValueConverter)FindResource("InvertBooleanConverter")));
                var lockGlyph = new FontImageSource
                {
                    Color = Color.LightGray,
                    Size = 30,
                    FontFamily = (string)FindResource("FontelloFontFamily"),
                    Glyph = "\uE823"
                };
                lockIcon.Source = lockGlyph;
                secureLayout.Children.Add(lockIcon);

                unlockIcon.Margin = new Thickness(0, 0, 10, 0);
                unlockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked"));
                var unlockGlyph = new FontImageSource
                {
                    Color = (Color)FindResource("Success"),
                    Size = 30,
                    FontFamily = (string)FindResource("FontelloFontFamily"),
                    Glyph = "\uE823"
                };
                unlockIcon.Source = unlockGlyph;
                secureLayout.Children.Add(unlockIcon);

                iconsLayout.Children.Add(secureLayout);
                grid.Children.Add(iconsLayout);

                // The frames are nested only at the end, after every child has been configured.
                innerFrame.Content = grid;
                outerFrame.Content = innerFrame;
                return outerFrame;
            }

            /// <summary>
            /// Returns the first match in parentValues order and skips entries that are not
            /// VisualElements or have no Resources. It then tries the application dictionary and
            /// throws if the key is still missing. Example: if ItemBgColor is defined on a parent
            /// and in the application, the parent's value is used.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Only BindableObjects are checked. An object without a name scope yields null through
            /// ?. and is skipped, and the first non-null match is returned.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        object found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                throw new KeyNotFoundException($"Can not find the object referenced by {name}");
            }
        }

        /// <summary>
        /// Builds the same layout with nested initializers. Resources are read straight from the
        /// application dictionary, and the organisation binding uses PageRoot as its source
        /// directly. Differences: the lock glyph takes the Primary color, StyleIds are set at
        /// creation, and the icon column has no background of its own.
        /// </summary>
        private object LoadDataTemplate()
        {
            var sectorLabel = new Label
            {
                TextColor = ((Color)Application.Current.Resources["PrimaryTitle"]),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };
            sectorLabel.SetBinding(Label.TextProperty, "SectorName");

            var organisationLabel = new Label
            {
                TextColor = ((Color)Application.Current.Resources["SecondaryTitle"]),
            };
            // The binding source is whatever PageRoot holds when this method runs, not a later
            // lookup.
            organisationLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Site.OrganisationName", source: PageRoot));

            var versionCaption = new Span
            {
                TextColor = ((Color)Application.Current.Resources["SecondaryTitle"]),
            };
            // The "." path with stringFormat turns the Version resource string into its captioned
            // form with a trailing colon.
            versionCaption.SetBinding(Span.TextProperty, new Binding(".", stringFormat: "{0}:", source: CombinedApp.Resources.AppResources.Version));

            var versionValue = new Span
            {
                TextColor = ((Color)Application.Current.Resources["PrimaryTitle"]),
            };
            versionValue.SetBinding(Span.TextProperty, "Version");

            var publishedCaption = new Span
            {
                TextColor = ((Color)Application.Current.Resources["SecondaryTitle"]),
            };
            publishedCaption.SetBinding(Span.TextProperty, new Binding(".", stringFormat: "{0}:", source: CombinedApp.Resources.AppResources.Published));

            var publishedValue = new Span
            {
                TextColor = ((Color)Application.Current.Resources["PrimaryTitle"]),
            };
            publishedValue.SetBinding(Span.TextProperty, "LastPublishHumanised");

            // Same left column as the other layouts: sector, organisation, then a horizontal line
            // with version at the start and published at the end.
            var detailsLayout = new StackLayout
            {
                BackgroundColor = ((Color)Application.Current.Resources["ItemBgColor"]),
                Padding = new Thickness(15, 15, 15, 15),
                Children =
                {
                    sectorLabel,
                    organisationLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Fill,
                        Children =
                        {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        versionCaption,
                                        versionValue,
                                    }
                                },
                            },
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        publishedCaption,
                                        publishedValue,
                                    }
                                },
                            },
                        }
                    }
                },
            };

            // StyleId is set here, so the name scope below only registers names and does no
            // StyleId check.
            var selectionImage = new Image
            {
                IsVisible = true,
                Margin = new Thickness(0, 0, 10, 0),
                StyleId = "selectionImage",
                Source = new FontImageSource
                {
                    Color = ((Color)Application.Current.Resources["Success"]),
                    Size = 30,
                    FontFamily = ((string)Application.Current.Resources["FontelloFontFamily"]),
                    Glyph = "\uE810",
                }
            };

            // Primary color here, where both nested templates use light gray for the lock glyph.
            var lockIcon = new Image
            {
                Margin = new Thickness(0, 0, 10, 0),
                StyleId = "lockIcon",
                Source = new FontImageSource
                {
                    Color = ((Color)Application.Current.Resources["Primary"]),
                    Size = 30,
                    FontFamily = ((string)Application.Current.Resources["FontelloFontFamily"]),
                    Glyph = "\uE823",
                }
            };
            // Shown through the InvertBooleanConverter resource, while unlockIcon below binds
            // IsUnlocked directly.
            lockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnlocked", converter: ((IValueConverter)Application.Current.Resources["InvertBooleanConverter"])));

            var unlockIcon = new Image
            {
                Margin = new Thickness(0, 0, 10, 0),
                StyleId = "unlockIcon",
                Source = new FontImageSource
                {
                    Color = ((Color)Application.Current.Resources["Success"]),
                    Size = 30,
                    FontFamily = ((string)Application.Current.Resources["FontelloFontFamily"]),
                    Glyph = "\uE823",
                }
            };
            unlockIcon.SetBinding(VisualElement.IsVisibleProperty, "IsUnlocked");

            var secureIcons = new StackLayout
            {
                Children =
                {
                    lockIcon,
                    unlockIcon,
                }
            };
            // Hides both lock icons unless the item's IsSecureGuide is true.
            secureIcons.SetBinding(VisualElement.IsVisibleProperty, "IsSecureGuide");

            // No BackgroundColor is set, so the inner frame's ItemBgColor lies behind the icon
            // column.
            var iconsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    selectionImage,
                    secureIcons,
                }
            };

            // Columns are assigned before the grid initializer adds the children, so each lands in
            // its column when added.
            Grid.SetColumn(detailsLayout, 0);
            Grid.SetColumn(iconsLayout, 1);

            // new GridLength(1, GridUnitType.Star) below is the same single Star share as
            // GridLength.Star in the other layouts.
            var grid = new Grid
            {
                StyleId = "grid",
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                Children =
                {
                    detailsLayout,
                    iconsLayout,
                }
            };

            // A transparent outer frame padded 4 and 2 holds an inner frame with the item
            // background and zero padding, as in the other layouts.
            var outerFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(4, 2, 4, 2),
                HasShadow = false,
                Content = new Frame
                {
                    BackgroundColor = ((Color)Application.Current.Resources["ItemBgColor"]),
                    HasShadow = false,
                    Padding = 0,
                    Content = grid,
                },
            };

            // A new scope per call holds the four names for this row only, attached to the frame
            // that is returned.
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(outerFrame, nameScope);
            nameScope.RegisterName("grid", grid);
            nameScope.RegisterName("selectionImage", selectionImage);
            nameScope.RegisterName("lockIcon", lockIcon);
            nameScope.RegisterName("unlockIcon", unlockIcon);

            return outerFrame;
        }
    }
}
