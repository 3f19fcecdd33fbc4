/*
 * Builds in code the card shown for each item of the page's bindable layout named
 * pickingslipitems. The constructor installs LoadItemTemplate as the layout's DataTemplate
 * factory, so it runs once per item and returns a Frame whose labels bind to that item's
 * properties. Each card stacks a part row, a location row, a name row and a two-row quantity grid,
 * built with three static helpers. Tapping a card passes the item to PickingSlipItemCommand on the
 * layout's binding context.
 */
using GalveTro.Core.ViewModels;
using GalveTro.UI.Extensions;
using GalveTro.UI.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using VisualElement = Xamarin.Forms.VisualElement;

namespace GalveTro.UI.Views
{
    public partial class PickItemPage : ContentPage
    {
        public PickItemPage()
        {
            InitializeComponent();
            // This has to come after InitializeComponent, which is what assigns the
            // pickingslipitems field from the XAML.
            BindableLayout.SetItemTemplate(pickingslipitems, new DataTemplate(LoadItemTemplate));

            // On iOS this keeps the page content inside the safe area; other platforms ignore this
            // setting.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        private object LoadItemTemplate()
        {
            var frame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.DarkGray,
                Padding = new Thickness(10, 0, 5, 0),
                Margin = new Thickness(0, 0, 0, 5),
                CornerRadius = 5
            };

            var tapGesture = new TapGestureRecognizer();
            // The binding source is the layout rather than the item, so the path resolves against
            // the layout's BindingContext, where PickingSlipItemCommand lives, instead of the
            // item's own context.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.PickingSlipItemCommand", source: pickingslipitems));
            // The "." path binds the whole item, so the command receives the tapped item as its
            // parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            frame.GestureRecognizers.Add(tapGesture);

            var partRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 15
            };
            partRow.Children.Add(CreateDetailLabel("PartNumber", true));
            partRow.Children.Add(CreateDetailLabel("PartMasterNumber", true));
            partRow.Children.Add(CreateDetailLabel("Brand", true));
            var conditionLabel = CreateDetailLabel("Condition", true);
            // Letting the condition label expand takes up the spare width and pushes the status
            // icons that follow to the right end of the row.
            conditionLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            partRow.Children.Add(conditionLabel);

            var editButton = CreateStatusButton("GalveTro.UI.Assets.editb.png");
            // The edit icon binds IsProcessed through NotBooleanConverter, while the check icon
            // below binds the same flag directly.
            editButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsProcessed", converter: new NotBooleanConverter()));
            partRow.Children.Add(editButton);

            var checkButton = CreateStatusButton("GalveTro.UI.Assets.check.png");
            checkButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsProcessed"));
            partRow.Children.Add(checkButton);

            var locationRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 15
            };
            locationRow.Children.Add(CreateDetailLabel("Warehouse", true));
            locationRow.Children.Add(CreateDetailLabel("BinLocation", true));

            var nameRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            nameRow.Children.Add(CreateDetailLabel("PartName", false));

            var quantityGrid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 1
            };
            // Passing false leaves compressed layout off, so the grid keeps its own renderer.
            CompressedLayout.SetIsHeadless(quantityGrid, false);
            quantityGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            quantityGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // One auto-sized column for each AddQuantityColumn call below; those calls use indexes
            // 0 to 5, which must stay within this count of six.
            for (int column = 0; column < 6; column++)
            {
                quantityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            AddQuantityColumn(quantityGrid, 0, "Qty", "QuantityAvailable");
            AddQuantityColumn(quantityGrid, 1, "Picked", "QuantityTotalPicked");
            AddQuantityColumn(quantityGrid, 2, "This Pick", "QuantityPicked");
            AddQuantityColumn(quantityGrid, 3, "Outst.", "QuantityOutstanding");
            AddQuantityColumn(quantityGrid, 4, "Cancelled", "QuantityCancelled");
            AddQuantityColumn(quantityGrid, 5, "Tote/Pallet", "Tote");

            var detailsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 2
            };
            detailsLayout.Children.Add(partRow);
            detailsLayout.Children.Add(locationRow);
            detailsLayout.Children.Add(nameRow);
            detailsLayout.Children.Add(quantityGrid);

            // The horizontal wrapper adds the 8-unit top and bottom margin around the details
            // stack.
            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 8)
            };
            rowLayout.Children.Add(detailsLayout);

            var rootLayout = new StackLayout();
            rootLayout.Children.Add(rowLayout);

            frame.Content = rootLayout;
            return frame;
        }

        /// <summary>
        /// Uses the small named font size and binds Text to the given property path on the item.
        /// The bold flag only changes the font weight.
        /// </summary>
        private static Label CreateDetailLabel(string path, bool bold)
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            if (bold)
            {
                label.FontAttributes = FontAttributes.Bold;
            }
            label.SetBinding(Label.TextProperty, new Binding(path, BindingMode.TwoWay));
            return label;
        }

        /// <summary>
        /// Makes a fixed 20×20 icon. ProvideValue is called directly with a null service provider,
        /// so the resource name is resolved without XAML. The background is set to transparent only
        /// on Android, and other platforms keep the default color.
        /// </summary>
        private static ImageButton CreateStatusButton(string resource)
        {
            return new ImageButton
            {
                Source = (ImageSource)new ImageResourceExtension { Source = resource }.ProvideValue(null),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Device.RuntimePlatform == Device.Android ? Color.Transparent : default(Color)
            };
        }

        /// <summary>
        /// Fills one grid column with a bold static header in row 0 and a value label in row 1
        /// bound to path. For example, column 2 gets "This Pick" at row 0 and the QuantityPicked
        /// value at row 1.
        /// </summary>
        private static void AddQuantityColumn(Grid grid, int column, string header, string path)
        {
            var headerLabel = new Label
            {
                Text = header,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(headerLabel, 0);
            Grid.SetColumn(headerLabel, column);
            grid.Children.Add(headerLabel);

            var valueLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            valueLabel.SetBinding(Label.TextProperty, new Binding(path, BindingMode.TwoWay));
            // The row and column must be set before the label is added, so the grid places it in
            // the right cell.
            Grid.SetRow(valueLabel, 1);
            Grid.SetColumn(valueLabel, column);
            grid.Children.Add(valueLabel);
        }
    }
}
