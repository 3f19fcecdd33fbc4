/*
 * Builds the invoice packing page in code: a header with the invoice's code, customer and status,
 * a scrollable list of invoice items, and a packing panel for the selected item. The list's rows
 * come from CreateInvoiceItemView, and their tap command is bound through the invoiceitems field,
 * so that field must be set before any row is built. The packing panel shows while IsPacking is
 * true, and a dim layer plus spinner cover everything while IsBusy is true.
 * OnBindingContextChanged passes the view model's scan results to its own ScanComplete.
 */
using GalveTro.Core.ViewModels;
using Prism.Navigation;
using GalveTro.UI.Extensions;
using GalveTro.UI.Renderers;
using GalveTro.UI.Views.Partials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;

namespace GalveTro.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackItemPage : ContentPage
    {
        Button Process, Apply, Close;
        /// <summary>
        /// Set in InitializeComponent before the item template is attached; row tap bindings use it
        /// as their source to reach the page view model's InvoiceItemCommand.
        /// </summary>
        StackLayout invoiceitems;
        ContentView bgLayer;

        public PackItemPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The context must derive from ViewModelBase, or this cast throws. The event's sender
            // must also be a PackItemPageViewModel, since the handler casts it before calling
            // ScanComplete.
            if (BindingContext != null)
            {
                ((ViewModelBase)BindingContext).OnScanComplete += (s, p) => ((PackItemPageViewModel)s).ScanComplete(s, p);
            }
        }

        /// <summary>
        /// Builds the page in code; children added later to the grid draw on top, so the packing
        /// panel covers the list and the busy layer covers both.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Invoice Items";
            BackgroundColor = Color.White;

            var fulfilmentItem = new ToolbarItem
            {
                Text = "Fulfilment",
                Order = ToolbarItemOrder.Primary
            };
            fulfilmentItem.SetBinding(MenuItem.CommandProperty, "BackToFulfilment");
            fulfilmentItem.IconImageSource = ResourceImage("GalveTro.UI.Assets.truck.png");
            fulfilmentItem.Icon = Device.RuntimePlatform == Device.Android
                ? "truckw.png"
                : Device.RuntimePlatform == Device.UWP ? "Assets\\truckw.png" : "menu.png";
            ToolbarItems.Add(fulfilmentItem);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var mainLayout = new StackLayout
            {
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var invoiceRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            invoiceRow.Children.Add(SmallLabel("Invoice:", true));
            invoiceRow.Children.Add(BoundLabel("Invoice.Code", BindingMode.Default, false));
            mainLayout.Children.Add(invoiceRow);

            var customerRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            customerRow.Children.Add(BoundLabel("Invoice.Customer", BindingMode.Default, false));
            mainLayout.Children.Add(customerRow);

            var statusRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            statusRow.Children.Add(SmallLabel("Status:", true));
            statusRow.Children.Add(BoundLabel("Invoice.Status", BindingMode.Default, false));
            mainLayout.Children.Add(statusRow);

            var itemsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10
            };

            var itemsLabel = SmallLabel("Invoice Item(s)", true);
            itemsLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            itemsLabel.VerticalTextAlignment = TextAlignment.Center;
            itemsLabel.Margin = new Thickness(0, 10, 0, 0);
            itemsRow.Children.Add(itemsLabel);

            var scanButton = new ImageButton
            {
                Source = ResourceImage("GalveTro.UI.Assets.qrcode.png"),
                CommandParameter = "PackItemPage",
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = AndroidTransparent()
            };
            scanButton.SetBinding(ImageButton.CommandProperty, "ScanCommand");
            scanButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Invoice.IsProcessed", converter: NotBoolean()));
            itemsRow.Children.Add(scanButton);

            var refreshButton = new ImageButton
            {
                Source = ResourceImage("GalveTro.UI.Assets.refresh.png"),
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = AndroidTransparent()
            };
            refreshButton.SetBinding(ImageButton.CommandProperty, "RefreshCommand");
            itemsRow.Children.Add(refreshButton);

            Process = new Button
            {
                Text = "Process",
                Style = StaticStyle("buttonStyle"),
                Padding = new Thickness(10, 0),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Process.SetBinding(Button.CommandProperty, "ProcessCommand");
            Process.SetBinding(VisualElement.IsVisibleProperty, new Binding("Invoice.IsProcessed", converter: NotBoolean()));
            itemsRow.Children.Add(Process);
            mainLayout.Children.Add(itemsRow);

            invoiceitems = new StackLayout { Spacing = 0 };
            invoiceitems.SetBinding(BindableLayout.ItemsSourceProperty, "InvoiceItems");
            BindableLayout.SetItemTemplate(invoiceitems, new DataTemplate(CreateInvoiceItemView));

            var itemsScroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = invoiceitems
            };
            mainLayout.Children.Add(itemsScroll);
            grid.Children.Add(mainLayout);

            var packingPanel = new ContentView
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            packingPanel.SetBinding(VisualElement.IsVisibleProperty, "IsPacking", BindingMode.TwoWay);

            var packingLayout = new StackLayout { Padding = new Thickness(10) };
            var packingDetails = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var partRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            partRow.Children.Add(DetailLabel("SelectedInvoiceItem.PartNumber", true));
            partRow.Children.Add(DetailLabel("SelectedInvoiceItem.PartMasterNumber", true));
            partRow.Children.Add(DetailLabel("SelectedInvoiceItem.Brand", true));
            partRow.Children.Add(DetailLabel("SelectedInvoiceItem.Condition", true));
            packingDetails.Children.Add(partRow);

            var nameRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            nameRow.Children.Add(DetailLabel("SelectedInvoiceItem.PartName", false));
            packingDetails.Children.Add(nameRow);

            var quantityFrame = new Frame
            {
                Margin = new Thickness(10, 50, 10, 10),
                BorderColor = Color.DarkGray
            };
            var quantities = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var soldRow = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center };
            soldRow.Children.Add(CaptionLabel("Quantity Sold:"));
            soldRow.Children.Add(DetailLabel("SelectedInvoiceItem.QuantitySold", true));
            quantities.Children.Add(soldRow);

            var deliveredRow = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center };
            deliveredRow.Children.Add(CaptionLabel("Delivered:"));
            deliveredRow.Children.Add(DetailLabel("SelectedInvoiceItem.QuantityDelivered", true));
            quantities.Children.Add(deliveredRow);

            var quantityInput = new StackLayout { Spacing = 0 };
            var quantityCaption = CaptionLabel("Quantity This Invoice");
            quantityCaption.HorizontalOptions = LayoutOptions.FillAndExpand;
            quantityInput.Children.Add(quantityCaption);

            var quantityEntry = new DecimalEntry
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DecimalEntry)),
                Keyboard = Keyboard.Numeric,
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false
            };
            quantityEntry.SetBinding(Entry.TextProperty, "Quantity", BindingMode.TwoWay);
            quantityInput.Children.Add(quantityEntry);
            quantities.Children.Add(quantityInput);

            var outstandingRow = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center };
            outstandingRow.Children.Add(CaptionLabel("Outstanding:"));
            outstandingRow.Children.Add(DetailLabel("SelectedInvoiceItem.QuantityOutstanding", true));
            quantities.Children.Add(outstandingRow);

            quantityFrame.Content = quantities;
            packingDetails.Children.Add(quantityFrame);
            packingLayout.Children.Add(packingDetails);

            var actions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10
            };

            Apply = new Button { Text = "Apply", Style = StaticStyle("buttonStyle") };
            Apply.SetBinding(Button.CommandProperty, "ApplyCommand");
            actions.Children.Add(Apply);

            Close = new Button { Text = "Close", Style = StaticStyle("buttonSecondaryStyle") };
            Close.SetBinding(Button.CommandProperty, "CloseCommand");
            actions.Children.Add(Close);

            packingLayout.Children.Add(actions);
            packingPanel.Content = packingLayout;
            grid.Children.Add(packingPanel);

            bgLayer = new ContentView
            {
                BackgroundColor = Color.DarkGray,
                Opacity = 0.5
            };
            bgLayer.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", BindingMode.TwoWay);
            grid.Children.Add(bgLayer);

            grid.Children.Add(new BusyIndicator());

            Content = grid;
        }

        private static Label SmallLabel(string text, bool bold)
        {
            var label = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            // A null text leaves Text unset, so BoundLabel can fill it through a binding instead.
            if (text != null)
                label.Text = text;
            if (bold)
                label.FontAttributes = FontAttributes.Bold;
            return label;
        }

        private static Label BoundLabel(string path, BindingMode mode, bool bold)
        {
            var label = SmallLabel(null, bold);
            label.SetBinding(Label.TextProperty, path, mode);
            return label;
        }

        private static Label CaptionLabel(string text)
        {
            var label = SmallLabel(text, true);
            label.VerticalTextAlignment = TextAlignment.Center;
            return label;
        }

        /// <summary>
        /// Used for the packing panel, where paths start at SelectedInvoiceItem on the page view
        /// model rather than at a list item.
        /// </summary>
        private static Label DetailLabel(string path, bool bold)
        {
            // Two-way binding on a label only ever pushes source values, since a label never edits
            // its text.
            var label = BoundLabel(path, BindingMode.TwoWay, bold);
            label.VerticalTextAlignment = TextAlignment.Center;
            return label;
        }

        private static ImageSource ResourceImage(string source)
        {
            return (ImageSource)new ImageResourceExtension { Source = source }.ProvideValue(null);
        }

        private static IValueConverter NotBoolean()
        {
            return new NotBooleanConverter();
        }

        private static Style StaticStyle(string key)
        {
            // Throws if the key is absent from the application resources, so these styles must be
            // registered before the page is built.
            return (Style)Application.Current.Resources[key];
        }

        private static Color AndroidTransparent()
        {
            // On Android the image button's background is set to transparent; elsewhere the
            // default color leaves it unset.
            return Device.RuntimePlatform == Device.Android ? Color.Transparent : default(Color);
        }
    }
}
