using Xamarin.Forms;
using CombinedApp.Resources;

namespace CombinedApp.Views.MO
{
	public partial class MexSiteGuideListPage : ContentPage
	{
		private sealed partial class SiteGuideItemTemplate
		{
			/// <summary>
			/// Builds a new visual tree for one row on every call; nothing is shared between rows.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				var sectorLabel = new Label {
					TextColor = (Color)GetResource ("PrimaryTitle"),
					FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
					FontAttributes = FontAttributes.Bold,
				};
				sectorLabel.SetBinding (Label.TextProperty, "SectorName");

				var organisationLabel = new Label {
					TextColor = (Color)GetResource ("SecondaryTitle"),
				};
				// The organisation comes from the page's own binding context, not the row item, so
				// every row shows the same site's organisation.
				organisationLabel.SetBinding (Label.TextProperty, new Binding ("BindingContext.Site.OrganisationName", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (MexSiteGuideListPage))));

				var versionCaptionSpan = new Span {
					TextColor = (Color)GetResource ("SecondaryTitle"),
				};
				// The caption binds to the resource string itself and adds a trailing colon, so a
				// version row reads as the caption, a colon, then the value.
				versionCaptionSpan.SetBinding (Span.TextProperty, new Binding (".", source: AppResources.Version, stringFormat: "{0}:"));

				var versionSpan = new Span {
					TextColor = (Color)GetResource ("PrimaryTitle"),
				};
				versionSpan.SetBinding (Span.TextProperty, "Version");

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

				var detailsLayout = new StackLayout {
					BackgroundColor = (Color)GetResource ("ItemBgColor"),
					Padding = new Thickness (15, 15, 15, 15),
					Children = { sectorLabel, organisationLabel, infoLayout },
				};
				Grid.SetColumn (detailsLayout, 0);

				// Always visible here; nothing in this template binds its visibility, so showing
				// or hiding the selection mark is left to whoever looks it up by name.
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
				// Visible only while the guide is still locked; the converter flips IsUnlocked, so
				// this and unlockIcon are never shown together.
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
				unlockIcon.SetBinding (VisualElement.IsVisibleProperty, "IsUnlocked");
				// Same glyph as lockIcon; only the colour tells locked from unlocked, so changing
				// one glyph alone makes the two states look different shapes.
				unlockIcon.Source = new FontImageSource {
					Color = (Color)GetResource ("Success"),
					Size = 30,
					FontFamily = (string)GetResource ("FontelloFontFamily"),
					Glyph = "\uE823",
				};

				var secureGuideLayout = new StackLayout ();
				// Both lock icons sit inside this layout, so guides that are not secured show
				// neither, whatever IsUnlocked holds.
				secureGuideLayout.SetBinding (VisualElement.IsVisibleProperty, "IsSecureGuide");
				secureGuideLayout.Children.Add (lockIcon);
				secureGuideLayout.Children.Add (unlockIcon);

				var iconLayout = new StackLayout {
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = (Color)GetResource ("ItemBgColor"),
					Children = { selectionImage, secureGuideLayout },
				};
				Grid.SetColumn (iconLayout, 1);

				// The details column takes all spare width and the icon column only what its icons
				// need, so long names wrap rather than push the icons off the row.
				var grid = new Grid {
					ColumnDefinitions = {
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto },
					},
				};
				grid.Children.Add (detailsLayout);
				grid.Children.Add (iconLayout);

				var innerFrame = new Frame {
					BackgroundColor = (Color)GetResource ("ItemBgColor"),
					HasShadow = false,
					Padding = new Thickness (0),
					Content = grid,
				};

				var root = new Frame {
					BackgroundColor = Color.Transparent,
					Padding = new Thickness (4, 2, 4, 2),
					HasShadow = false,
					Content = innerFrame,
				};

				// Registers the named parts on the root so code holding a row can find them by
				// name; StyleId is filled only when nothing set it before.
				Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope ();
				Xamarin.Forms.Internals.NameScope.SetNameScope (root, nameScope);
				nameScope.RegisterName ("grid", grid);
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
			/// Throws if the key is missing from the application resources, and the casts above
			/// throw if the stored value has another type.
			/// </summary>
			static object GetResource (string key)
			{
				return Application.Current.Resources [key];
			}
		}
	}
}
