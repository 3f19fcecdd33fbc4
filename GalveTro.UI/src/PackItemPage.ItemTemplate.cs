/*
 * Builds, in code, the view for one invoice item: a bordered, tappable frame that stacks a header
 * line of part identifiers and status icons, a part name line, and a two-row grid of quantity
 * captions over quantity values. Every text and visibility binding reads a property of the item's
 * own binding context, so one view shape serves any item it is given. Tapping the frame runs a
 * command read from the BindingContext of invoiceitems and passes the whole item as the parameter.
 * The two static helpers place each caption in grid row 0 and its value in row 1 of the same
 * column.
 */
using Xamarin.Forms;
using Prism.Navigation;
using GalveTro.Core.ViewModels;
using GalveTro.UI.Renderers;
using GalveTro.UI.Extensions;

namespace GalveTro.UI.Views
{
	public partial class PackItemPage : ContentPage
	{
		private View CreateInvoiceItemView ()
		{
			var smallFontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label));
			// On Android the image buttons get a transparent background; on other platforms
			// default(Color) leaves the platform's own button background.
			var buttonBackground = Device.RuntimePlatform == Device.Android ? Color.Transparent : default (Color);

			var itemTapGesture = new TapGestureRecognizer ();
			// The item's binding context is the row data, so the command is bound with
			// invoiceitems as the source and read from that element's BindingContext.
			itemTapGesture.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.InvoiceItemCommand", source: invoiceitems));
			// Path "." passes the item's whole binding context object as the command parameter.
			itemTapGesture.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));

			var partNumberLabel = new Label { FontSize = smallFontSize, VerticalTextAlignment = TextAlignment.Center };
			partNumberLabel.SetBinding (Label.TextProperty, "PartNumber");

			var partMasterNumberLabel = new Label { FontSize = smallFontSize, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
			partMasterNumberLabel.SetBinding (Label.TextProperty, "PartMasterNumber");

			var brandLabel = new Label { FontSize = smallFontSize, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
			brandLabel.SetBinding (Label.TextProperty, "Brand");

			var conditionLabel = new Label
			{
				FontSize = smallFontSize,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			conditionLabel.SetBinding (Label.TextProperty, "Condition");

			var editButton = new ImageButton
			{
				Source = (ImageSource)new ImageResourceExtension { Source = "GalveTro.UI.Assets.editb.png" }.ProvideValue (null),
				HeightRequest = 20,
				WidthRequest = 20,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = buttonBackground
			};
			// The edit button binds IsProcessed through NotBooleanConverter, while the check
			// button below binds IsProcessed directly.
			editButton.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsProcessed", converter: new NotBooleanConverter ()));

			var processedButton = new ImageButton
			{
				Source = (ImageSource)new ImageResourceExtension { Source = "GalveTro.UI.Assets.check.png" }.ProvideValue (null),
				HeightRequest = 20,
				WidthRequest = 20,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = buttonBackground
			};
			processedButton.SetBinding (VisualElement.IsVisibleProperty, "IsProcessed");

			var headerLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 15,
				Children = { partNumberLabel, partMasterNumberLabel, brandLabel, conditionLabel, editButton, processedButton }
			};

			var partNameLabel = new Label { FontSize = smallFontSize, VerticalTextAlignment = TextAlignment.Center };
			partNameLabel.SetBinding (Label.TextProperty, "PartName");

			var partNameLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = { partNameLabel }
			};

			var quantitiesGrid = new Grid { ColumnSpacing = 15, RowSpacing = 1 };
			// Passing false keeps the grid as its own view rather than letting it be compressed
			// into its parent.
			CompressedLayout.SetIsHeadless (quantitiesGrid, false);
			quantitiesGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			quantitiesGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			// Adds five auto-width columns, indices 0 to 4, one for each caption and value pair
			// added below.
			for (var column = 0; column < 5; column++)
				quantitiesGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

			// Each pair shares a column index, so, for example, "Outst." and QuantityOutstanding
			// both go in column 4, with the caption above the value.
			quantitiesGrid.Children.Add (CreateQuantityHeader ("Qty", 0, smallFontSize));
			quantitiesGrid.Children.Add (CreateQuantityValue ("QuantitySold", 0, smallFontSize));
			quantitiesGrid.Children.Add (CreateQuantityHeader ("Delivered", 1, smallFontSize));
			quantitiesGrid.Children.Add (CreateQuantityValue ("QuantityDelivered", 1, smallFontSize));
			quantitiesGrid.Children.Add (CreateQuantityHeader ("Avail to Inv.", 2, smallFontSize));
			quantitiesGrid.Children.Add (CreateQuantityValue ("QuantityAvailableToInvoice", 2, smallFontSize));
			quantitiesGrid.Children.Add (CreateQuantityHeader ("This Inv.", 3, smallFontSize));
			quantitiesGrid.Children.Add (CreateQuantityValue ("QuantityThisInvoice", 3, smallFontSize));
			quantitiesGrid.Children.Add (CreateQuantityHeader ("Outst.", 4, smallFontSize));
			quantitiesGrid.Children.Add (CreateQuantityValue ("QuantityOutstanding", 4, smallFontSize));

			var detailsLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = { headerLayout, partNameLayout, quantitiesGrid }
			};

			// Margin (0, 8) adds 8 units above and below the details and none at the sides.
			var rowLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (0, 8),
				Children = { detailsLayout }
			};

			// The bottom margin of 5 separates consecutive item frames, and the padding is 10 on
			// the left and 5 on the right with none above or below.
			var itemFrame = new Frame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BorderColor = Color.DarkGray,
				Padding = new Thickness (10, 0, 5, 0),
				Margin = new Thickness (0, 0, 0, 5),
				CornerRadius = 5
			};
			// The tap gesture is attached to the frame, so a tap anywhere on the item runs the
			// bound command.
			itemFrame.GestureRecognizers.Add (itemTapGesture);
			itemFrame.Content = new StackLayout { Children = { rowLayout } };

			return itemFrame;
		}

		/// <summary>
		/// Returns a bold, centred caption with fixed text, placed in row 0 at the given column
		/// index.
		/// </summary>
		private static Label CreateQuantityHeader (string text, int column, double fontSize)
		{
			var header = new Label
			{
				Text = text,
				FontSize = fontSize,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow (header, 0);
			Grid.SetColumn (header, column);
			return header;
		}

		/// <summary>
		/// Binds the label text to the given property path of the item and places it in row 1, so
		/// it lines up under a caption only when both use the same column index.
		/// </summary>
		private static Label CreateQuantityValue (string path, int column, double fontSize)
		{
			var value = new Label
			{
				FontSize = fontSize,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			value.SetBinding (Label.TextProperty, path);
			Grid.SetRow (value, 1);
			Grid.SetColumn (value, column);
			return value;
		}
	}
}
