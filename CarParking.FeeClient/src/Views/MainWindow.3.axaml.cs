/*
 * Builds the card that shows one car park lane. BuildWayCard returns a card whose bindings resolve
 * against the lane item set as its DataContext. RootBinding reaches past that item to the window's
 * own DataContext for shared captions, commands and device sessions. Every lane command receives
 * the lane item itself as its parameter, so one window-level command serves all cards. The
 * helpers only assemble repeated pieces of the card; the constructor in MainWindow.axaml.cs makes
 * BuildWayCard the lane grid's item template.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CarParking.FeeClient.Controls;

namespace CarParking.FeeClient.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Paths are prefixed with DataContext and resolved on the element named RootWindow, so a
    /// binding made inside a lane card reads that element's view model instead of the lane item;
    /// for example RootBinding("BtnOpenGate") reads DataContext.BtnOpenGate of RootWindow. A
    /// binding made in code looks the name up in the name scope it is given, here the window's.
    /// </summary>
    private Binding RootBinding(string path) =>
        new Binding("DataContext." + path)
        {
            ElementName = "RootWindow",
            NameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this))
        };

    /// <summary>
    /// The text comes from whatever binding the caller passes, so the same label shape serves both
    /// lane fields and root captions.
    /// </summary>
    private static TextBlock MutedLabel(IBinding text, double opacity, double fontSize)
    {
        var label = new TextBlock
        {
            Opacity = opacity,
            FontSize = fontSize,
            VerticalAlignment = VerticalAlignment.Center
        };
        label.Bind(TextBlock.TextProperty, text);
        return label;
    }

    /// <summary>
    /// The visibility path resolves against the lane item, while the text path goes through
    /// RootBinding to the window's captions, so every card shows the same badge wording and only
    /// the visibility differs per lane.
    /// </summary>
    private Border StatusBadge(string badgeClass, string visiblePath, string textPath)
    {
        var badge = new Border();
        badge.Classes.Add("status-badge");
        badge.Classes.Add(badgeClass);
        badge.Bind(IsVisibleProperty, new Binding(visiblePath));

        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, RootBinding(textPath));
        text.Classes.Add("badge-text");
        badge.Child = text;
        return badge;
    }

    /// <summary>
    /// The scrim brush is read from the given resource host as an observable, so the overlay
    /// background follows the resource whenever its value changes.
    /// </summary>
    private static Border StatusOverlay(string visiblePath, IResourceHost resources)
    {
        var overlay = new Border
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(8, 4, 8, 4)
        };
        overlay.Bind(Border.BackgroundProperty, resources.GetResourceObservable("FeeOverlayScrim"));
        overlay.Bind(IsVisibleProperty, new Binding(visiblePath));

        var status = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.85,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // The status text binds to the lane's PreviewStatus, the same value the centred
        // placeholder text shows when there is no picture.
        status.Bind(TextBlock.TextProperty, new Binding("PreviewStatus"));
        overlay.Child = status;
        return overlay;
    }

    /// <summary>
    /// The card layout is a DockPanel with the header docked top, the footer docked bottom, and the
    /// video area added last, which fills the space left between them. Bindings without RootBinding
    /// resolve against the lane item that is the card's DataContext.
    /// </summary>
    private Control BuildWayCard()
    {
        var card = new Border();
        card.Classes.Add("way-card");
        card.BindClass("selected", new Binding("IsSelected"), null);
        card.BindClass("disabled", new Binding("IsDisabled"), null);
        // Direct plus Bubble lets the handler see presses on the card itself and presses bubbling
        // up from its children. Tag is bound to the whole lane item, which hands the handler the
        // lane that was pressed.
        card.AddHandler(PointerPressedEvent, WayCard_OnPointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        card.Bind(TagProperty, new Binding());

        var dock = new DockPanel();
        card.Child = dock;

        // Header: lane name, type, camera vendor, status badges and the entry toggle
        var header = new Border();
        dock.Children.Add(header);
        DockPanel.SetDock(header, Dock.Top);
        header.Classes.Add("way-card-header");

        // The star column holds the title row, and the Auto column keeps the entry toggle at the
        // right edge at its natural width.
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Child = headerGrid;

        var titleRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        headerGrid.Children.Add(titleRow);

        var name = new TextBlock { FontWeight = FontWeight.Bold, FontSize = 14 };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        titleRow.Children.Add(name);
        titleRow.Children.Add(MutedLabel(new Binding("WayTypeLabel"), 0.55, 12));
        titleRow.Children.Add(MutedLabel(new Binding("CameraVendorLabel"), 0.5, 11));
        titleRow.Children.Add(StatusBadge("disabled-badge", "IsDisabled", "BadgeForbid"));
        titleRow.Children.Add(StatusBadge("lock-badge", "IsLock", "BadgeLongOpen"));

        var allowEnterToggle = new Button();
        headerGrid.Children.Add(allowEnterToggle);
        Grid.SetColumn(allowEnterToggle, 1);
        allowEnterToggle.Bind(ContentControl.ContentProperty, new Binding("AllowEnterToggleText"));
        allowEnterToggle.Classes.Add("header-link");
        // The command comes from the window's view model and the parameter is the lane item, so
        // one command serves every card.
        allowEnterToggle.Bind(Button.CommandProperty, RootBinding("ToggleAllowEnterCommand"));
        allowEnterToggle.Bind(Button.CommandParameterProperty, new Binding());

        // Footer: plate, car type, remark and lane actions
        var footer = new Border
        {
            Padding = new Thickness(10, 8, 10, 8),
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        dock.Children.Add(footer);
        DockPanel.SetDock(footer, Dock.Bottom);
        // Resource lookups start from the footer, so the brushes resolve once the footer is in the
        // visual tree and update if those resources change.
        footer.Bind(Border.BackgroundProperty, footer.GetResourceObservable("FeeSurfaceRaised"));
        footer.Bind(Border.BorderBrushProperty, footer.GetResourceObservable("FeeBorder"));

        var footerStack = new StackPanel { Spacing = 6 };
        footer.Child = footerStack;

        // Four columns pair each caption with its value: the plate caption and plate sit in
        // columns 0 and 1, and the car type caption and value in 2 and 3.
        var carGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,*") };
        footerStack.Children.Add(carGrid);

        carGrid.Children.Add(MutedLabel(RootBinding("LabelPlate"), 0.55, 12));

        var plate = new TextBlock
        {
            Margin = new Thickness(8, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        carGrid.Children.Add(plate);
        Grid.SetColumn(plate, 1);
        plate.Bind(TextBlock.TextProperty, new Binding("DisplayCarNo"));
        plate.Classes.Add("plate-no");
        // The ! prefix negates HasCarNo, so the plate text carries the empty class exactly while
        // the lane has no plate.
        plate.BindClass("empty", new Binding("!HasCarNo"), null);

        var carTypeLabel = MutedLabel(RootBinding("LabelCarType"), 0.55, 12);
        carGrid.Children.Add(carTypeLabel);
        Grid.SetColumn(carTypeLabel, 2);

        var carType = new TextBlock
        {
            FontSize = 14,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        carGrid.Children.Add(carType);
        Grid.SetColumn(carType, 3);
        carType.Bind(TextBlock.TextProperty, new Binding("DisplayCarType"));

        var remarkGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        footerStack.Children.Add(remarkGrid);

        remarkGrid.Children.Add(MutedLabel(RootBinding("LabelRemark"), 0.55, 12));

        var remark = new TextBlock
        {
            FontSize = 13,
            Opacity = 0.85,
            Margin = new Thickness(8, 0, 0, 0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        remarkGrid.Children.Add(remark);
        Grid.SetColumn(remark, 1);
        remark.Bind(TextBlock.TextProperty, new Binding("DisplayRemark"));

        var actions = new WrapPanel();
        footerStack.Children.Add(actions);

        // The local helper appends each button to actions in call order, so the order of the calls
        // below is the order the buttons appear in the wrap panel. Extra classes follow
        // way-action, and every command gets the lane item as its parameter.
        Button AddAction(IBinding content, string commandPath, params string[] classes)
        {
            var button = new Button();
            actions.Children.Add(button);
            button.Bind(ContentControl.ContentProperty, content);
            button.Classes.Add("way-action");
            button.Classes.AddRange(classes);
            button.Bind(Button.CommandProperty, RootBinding(commandPath));
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

        AddAction(RootBinding("BtnOpenGate"), "RequestOpenGateCommand", "open-gate", "Accent");
        AddAction(RootBinding("BtnCloseGate"), "CloseGateCommand", "Outline");
        AddAction(RootBinding("BtnRecognize"), "TriggerCommand", "Outline");
        var addCar = AddAction(RootBinding("BtnAddCar"), "RequestAddCarCommand", "Outline");
        // The add car button is visible only on entrance lanes.
        addCar.Bind(IsVisibleProperty, new Binding("IsEntrance"));
        AddAction(RootBinding("BtnModifyPlate"), "RequestModifyPlateCommand", "Outline");
        // This caption comes from the lane item rather than the root, so its wording can differ
        // from lane to lane.
        AddAction(new Binding("LongOpenButtonText"), "TeamModeCommand", "Outline");
        AddAction(RootBinding("BtnClearCar"), "ClearWayCommand", "Danger");

        // Video area: live SDK view, snapshot preview, placeholder and status overlays
        var videoArea = new Border { Margin = new Thickness(0, 0, 0, 0) };
        dock.Children.Add(videoArea);
        videoArea.Classes.Add("video-area");

        // Panel children draw in insertion order: the SDK view is at the back, then the preview
        // image, then the placeholder, with the two status overlays on top.
        var videoPanel = new Panel();
        videoArea.Child = videoPanel;

        var sdkVideo = new SdkVideoView
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        videoPanel.Children.Add(sdkVideo);
        sdkVideo.Bind(SdkVideoView.WayIdProperty, new Binding("Id"));
        sdkVideo.Bind(SdkVideoView.SessionsProperty, RootBinding("DeviceSessions"));
        sdkVideo.Bind(SdkVideoView.SelectCommandProperty, RootBinding("SelectWayCommand"));
        sdkVideo.Bind(SdkVideoView.SelectCommandParameterProperty, new Binding());
        // The SDK view follows UseSdkVideoHost, and the placeholder below uses the negated path,
        // so exactly one of the two is visible.
        sdkVideo.Bind(IsVisibleProperty, new Binding("UseSdkVideoHost"));

        var preview = new Image
        {
            Stretch = Stretch.UniformToFill,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        videoPanel.Children.Add(preview);
        preview.Bind(Image.SourceProperty, new Binding("PreviewImage"));
        preview.Bind(IsVisibleProperty, new Binding("HasPreviewImage"));
        // The preview also carries the press handler and the lane as Tag, so a press on the image
        // gives the handler the same lane as a press elsewhere on the card.
        preview.AddHandler(PointerPressedEvent, WayCard_OnPointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        preview.Bind(TagProperty, new Binding());

        var placeholder = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Spacing = 6
        };
        videoPanel.Children.Add(placeholder);
        // The placeholder shows whenever the SDK host is off. Inside it, the hint and status
        // appear only while there is also no preview image, so when a preview image exists the
        // placeholder is present but empty.
        placeholder.Bind(IsVisibleProperty, new Binding("!UseSdkVideoHost"));

        var noPreview = new StackPanel { Spacing = 6 };
        placeholder.Children.Add(noPreview);
        noPreview.Bind(IsVisibleProperty, new Binding("!HasPreviewImage"));

        var hint = new TextBlock
        {
            FontSize = 15,
            Opacity = 0.4,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        noPreview.Children.Add(hint);
        hint.Bind(TextBlock.TextProperty, new Binding("CameraVideoHint"));

        var previewStatus = new TextBlock
        {
            FontSize = 12,
            Opacity = 0.45,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 300,
            TextAlignment = TextAlignment.Center
        };
        noPreview.Children.Add(previewStatus);
        previewStatus.Bind(TextBlock.TextProperty, new Binding("PreviewStatus"));

        // Two overlays share the PreviewStatus text, one shown with the SDK view and one with the
        // preview image. If both flags are true, both are visible, stacked at the bottom edge.
        videoPanel.Children.Add(StatusOverlay("UseSdkVideoHost", videoPanel));
        videoPanel.Children.Add(StatusOverlay("HasPreviewImage", videoPanel));

        return card;
    }
}
