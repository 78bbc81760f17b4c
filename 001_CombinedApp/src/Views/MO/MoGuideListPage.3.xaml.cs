using System.Collections.Generic;
using Xamarin.Forms;

namespace CombinedApp.Views.MO {

	public partial class MoGuideListPage : Xamarin.Forms.ContentPage {

		/// <summary>
		/// Builds a new visual tree for one list row on every call; the caller gets the root frame
		/// typed as object.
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
			var GuideIcons = new StackLayout ();
			var onSecureGuideImage = new Image ();
			var selectionImageSource = new FontImageSource ();
			var secureGuideIcons = new StackLayout ();
			var guideLockImage = new Image ();
			var lockImageSource = new FontImageSource ();
			var guideUnLockImage = new Image ();
			var unlockImageSource = new FontImageSource ();

			// Each call gets its own name scope on the root frame, so every row created from this
			// template can reuse the same names without clashing.
			var nameScope = new Xamarin.Forms.Internals.NameScope ();
			Xamarin.Forms.Internals.NameScope.SetNameScope (rootFrame, nameScope);
			((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName ("grid", grid);
			// StyleId is only filled in when nothing has set it yet, so an earlier value is kept.
			if (grid.StyleId == null) grid.StyleId = "grid";
			((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName ("selectionImage", onSecureGuideImage);
			if (onSecureGuideImage.StyleId == null) onSecureGuideImage.StyleId = "selectionImage";
			((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName ("lockIcon", guideLockImage);
			if (guideLockImage.StyleId == null) guideLockImage.StyleId = "lockIcon";
			((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName ("unlockIcon", guideUnLockImage);
			if (guideUnLockImage.StyleId == null) guideUnLockImage.StyleId = "unlockIcon";

			rootFrame.BackgroundColor = Color.Transparent;
			rootFrame.Padding = new Thickness (4, 2, 4, 2);
			rootFrame.HasShadow = false;

			// The same item background is applied to the frame, the details and the icons, so no
			// gaps show between them.
			guideFrame.BackgroundColor = (Color)GetStaticResource ("ItemBgColor");
			guideFrame.HasShadow = false;
			guideFrame.Padding = new Thickness (0);

			// The star column takes whatever width the icon column, sized to its content, leaves
			// over.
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

			// This binds to the page's own BindingContext through PageRoot, not to the row item,
			// so every row shows the same organisation name.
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

			// EndAndExpand takes up the spare width, pushing the published text to the right edge,
			// away from the version.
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

			Grid.SetColumn (GuideIcons, 1);
			GuideIcons.Orientation = StackOrientation.Vertical;
			GuideIcons.VerticalOptions = LayoutOptions.Center;
			GuideIcons.BackgroundColor = (Color)GetStaticResource ("ItemBgColor");

			// This icon is always shown and does not depend on the guide being secure.
			onSecureGuideImage.IsVisible = true;
			onSecureGuideImage.Margin = new Thickness (0, 0, 10, 0);
			selectionImageSource.Color = Color.LightGray;
			selectionImageSource.Size = 30;
			selectionImageSource.FontFamily = (string)GetStaticResource ("FontelloFontFamily");
			selectionImageSource.Glyph = "\uE810";
			onSecureGuideImage.Source = selectionImageSource;
			GuideIcons.Children.Add (onSecureGuideImage);

			// When IsSecureGuide is false, the whole lock/unlock group is hidden whatever
			// IsUnlocked holds.
			secureGuideIcons.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsSecureGuide"));

			guideLockImage.Margin = new Thickness (0, 0, 10, 0);
			// The converter inverts IsUnlocked, so exactly one of the lock and unlock images is
			// visible for a given value.
			guideLockImage.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsUnlocked", converter: (IValueConverter)GetStaticResource ("InvertBooleanConverter")));
			lockImageSource.Color = Color.LightGray;
			lockImageSource.Size = 30;
			lockImageSource.FontFamily = (string)GetStaticResource ("FontelloFontFamily");
			lockImageSource.Glyph = "\uE823";
			guideLockImage.Source = lockImageSource;
			secureGuideIcons.Children.Add (guideLockImage);

			guideUnLockImage.Margin = new Thickness (0, 0, 10, 0);
			// This image shares the lock image's glyph and differs only in its colour and its
			// visibility binding.
			guideUnLockImage.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsUnlocked"));
			unlockImageSource.Color = (Color)GetStaticResource ("Success");
			unlockImageSource.Size = 30;
			unlockImageSource.FontFamily = (string)GetStaticResource ("FontelloFontFamily");
			unlockImageSource.Glyph = "\uE823";
			guideUnLockImage.Source = unlockImageSource;
			secureGuideIcons.Children.Add (guideUnLockImage);

			GuideIcons.Children.Add (secureGuideIcons);
			grid.Children.Add (GuideIcons);

			guideFrame.Content = grid;
			rootFrame.Content = guideFrame;
			return rootFrame;
		}

		/// <summary>
		/// Page resources take precedence over application resources. A missing key throws
		/// KeyNotFoundException, and the casts at the call sites throw if the stored value has
		/// another type.
		/// </summary>
		private object GetStaticResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out value))
				return value;
			throw new KeyNotFoundException ($"StaticResource not found for key {key}");
		}
	}
}
