using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CombinedApp.Views.MO
{
    public partial class MoGuideListPage : ContentPage
    {
        /// <summary>
        /// Builds the row template for the guide list. The factory runs once per realised row, so
        /// every row gets its own controls and its own name scope; nothing here is shared between
        /// rows.
        /// </summary>
        public object LoadDataTemplate() => new DataTemplate(() =>
        {
            var grid = new Grid();
            Frame frame = new Frame();
            // The transparent outer frame with padding 4,2 gives the visible gaps between rows.
            // The inner frame carries the row background.
            Frame holderFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(4, 2, 4, 2),
                HasShadow = false,
                Content = frame
            };

            // Each row gets a private name scope on the outer frame, so the names "grid",
            // "selectionImage", "lockIcon" and "unlockIcon" can repeat across rows without
            // clashing. Registering the same name twice in one scope throws.
            var nameScope = new NameScope();
            NameScope.SetNameScope(holderFrame, nameScope);
            ((INameScope)nameScope).RegisterName("grid", grid);
            if (grid.StyleId == null)
                grid.StyleId = "grid";

            // Resource lookups index the application dictionary directly, so a missing key throws
            // when a row is built, not at startup. The casts also need each entry to hold the
            // matching type.
            frame.BackgroundColor = (Color)Application.Current.Resources["ItemBgColor"];
            frame.HasShadow = false;
            frame.Padding = new Thickness(0);

            #region PageRow1

            // Column 0 takes the remaining width for the text, and column 1 is sized to its icons.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            var stkPage1Col0 = new StackLayout
            {
                Padding = new Thickness(15, 15, 15, 15),
                BackgroundColor = (Color)Application.Current.Resources["ItemBgColor"]
            };
            Grid.SetColumn(stkPage1Col0, 0);

            var lblSectorName = new Label
            {
                TextColor = (Color)Application.Current.Resources["PrimaryTitle"],
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold")
            };
            lblSectorName.SetBinding(Label.TextProperty, new Binding("SectorName"));

            stkPage1Col0.Children.Add(lblSectorName);


            var lblOrg = new Label
            {
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            // This binds against the page's binding context rather than the row item, so every row
            // shows the same organisation name. FindByName is resolved on the page when the
            // template runs; if no element is called "PageRoot", the source is null and the label
            // stays empty.
            lblOrg.SetBinding(Label.TextProperty, new Binding { Source = FindByName("PageRoot"), Path = "BindingContext.Site.OrganisationName" });
            stkPage1Col0.Children.Add(lblOrg);

            var stkPage2Info = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };

            var lblGuideAccessSub = new Label { HorizontalOptions = LayoutOptions.Start };

            var lblGuideAccessSubSpan = new Span
            {
                Text = "Version: ",
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            var lblGuideAccessSubValue = new Span
            {
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            lblGuideAccessSubValue.SetBinding(Span.TextProperty, new Binding { Path = "Version" });
            var formattedStringAccessSub = new FormattedString();
            formattedStringAccessSub.Spans.Add(lblGuideAccessSubSpan);
            formattedStringAccessSub.Spans.Add(lblGuideAccessSubValue);
            lblGuideAccessSub.FormattedText = formattedStringAccessSub;
            stkPage2Info.Children.Add(lblGuideAccessSub);

            // EndAndExpand pushes the published date to the right edge of the info line, with the
            // version kept on the left.
            var lblGuideAccessSubValueDate = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            var lblGuideAccessSubValueDateSpan = new Span
            {
                Text = "Published: ",
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            var lblGuideAccessSubValueDateValueSpan = new Span
            {
                TextColor = (Color)Application.Current.Resources["SecondaryTitle"]
            };
            lblGuideAccessSubValueDateValueSpan.SetBinding(Span.TextProperty, new Binding { Path = "LastPublishHumanised" });
            var formattedStringAccessSubValueDate = new FormattedString();
            formattedStringAccessSubValueDate.Spans.Add(lblGuideAccessSubValueDateSpan);
            formattedStringAccessSubValueDate.Spans.Add(lblGuideAccessSubValueDateValueSpan);
            lblGuideAccessSubValueDate.FormattedText = formattedStringAccessSubValueDate;
            stkPage2Info.Children.Add(lblGuideAccessSubValueDate);
            stkPage1Col0.Children.Add(stkPage2Info);

            var stkPage1Col1 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(stkPage1Col1, 1);

            // The selection mark starts visible and is not bound here. Code that shows or hides it
            // per row finds it by the name "selectionImage" in the row's scope.
            var lblSelectionImage = new Image
            {
                IsVisible = (bool)new VisualElement.VisibilityConverter().ConvertFromInvariantString("True"),
                Margin = new Thickness(0, 0, 10, 0),
                Source = new FontImageSource
                {
                    Color = (Color)Application.Current.Resources["Success"],
                    Size = (double)new FontSizeConverter().ConvertFromInvariantString("30"),
                    FontFamily = (string)Application.Current.Resources["FontelloFontFamily"],
                    Glyph = "\uE810"
                }
            };
            ((INameScope)nameScope).RegisterName("selectionImage", lblSelectionImage);
            if (lblSelectionImage.StyleId == null)
                lblSelectionImage.StyleId = "selectionImage";
            stkPage1Col1.Children.Add(lblSelectionImage);

            var stkLockIcons = new StackLayout();
            // The parent stack hides both lock icons for guides that are not secure, whatever
            // IsUnlocked holds.
            stkLockIcons.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsSecureGuide" });

            var lblLockIcon = new Image
            {
                Margin = new Thickness(0, 0, 10, 0),
                Source = new FontImageSource
                {
                    Color = (Color)Application.Current.Resources["Primary"],
                    Size = (double)new FontSizeConverter().ConvertFromInvariantString("30"),
                    FontFamily = (string)Application.Current.Resources["FontelloFontFamily"],
                    Glyph = "\uE823"
                }
            };
            // The lock and unlock icons use the same glyph and differ only in colour. Exactly one
            // shows at a time: the lock when IsUnlocked is false, via the inverting converter from
            // application resources, and the unlock when it is true.
            lblLockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsUnlocked", Converter = (IValueConverter)Application.Current.Resources["InvertBooleanConverter"] });
            ((INameScope)nameScope).RegisterName("lockIcon", lblLockIcon);
            if (lblLockIcon.StyleId == null)
                lblLockIcon.StyleId = "lockIcon";
            stkLockIcons.Children.Add(lblLockIcon);

            var lblUnLockIcon = new Image
            {
                Margin = new Thickness(0, 0, 10, 0),
                Source = new FontImageSource
                {
                    Color = (Color)Application.Current.Resources["Success"],
                    Size = (double)new FontSizeConverter().ConvertFromInvariantString("30"),
                    FontFamily = (string)Application.Current.Resources["FontelloFontFamily"],
                    Glyph = "\uE823"
                }
            };
            lblUnLockIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsUnlocked" });
            ((INameScope)nameScope).RegisterName("unlockIcon", lblUnLockIcon);
            if (lblUnLockIcon.StyleId == null)
                lblUnLockIcon.StyleId = "unlockIcon";
            stkLockIcons.Children.Add(lblUnLockIcon);
            stkPage1Col1.Children.Add(stkLockIcons);


            grid.Children.Add(stkPage1Col0);
            grid.Children.Add(stkPage1Col1);

            frame.Content = grid;
            #endregion
            return holderFrame;
        });
    }
}
