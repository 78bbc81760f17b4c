using Syncfusion.XForms;
using Xamarin.Forms;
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

		private DataTemplate CreateItemTemplate()
		{
			// Each realized item builds its own label and frames; colours are read from resources
			// at that moment.
			return new DataTemplate(() =>
			{
				var label = new Label
				{
					TextColor = GetResourceColor("FgTextColor"),
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center
				};
				// Binds to FormattedLabel on the item's binding context.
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

				// Transparent outer frame with 4/2 padding gives the spacing between cards.
				return new Frame
				{
					BackgroundColor = Color.Transparent,
					Padding = new Thickness(4, 2, 4, 2),
					HasShadow = false,
					Content = innerFrame
				};
			});
		}

		private Color GetResourceColor(string key)
		{
			// Page resources take precedence over application-wide ones.
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return (Color)value;
			}
			// Only reached when the page's own dictionary lacks the key; the indexer throws if the
			// application resources lack it too, and the cast throws if the value isn't a Color.
			return (Color)Application.Current.Resources[key];
		}
	}
}
