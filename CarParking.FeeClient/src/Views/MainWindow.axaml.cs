/*
 * Code-behind that turns pointer presses in the main window into commands on the MainViewModel
 * held in DataContext, and keeps the lane grid's column count in step with that view model. When a
 * MainViewModel becomes the DataContext, the window listens for its property changes and reapplies
 * WayGridColumns whenever that property changes. The constructor also makes BuildWayCard the lane
 * grid's item template and puts the product title on the window once it has loaded. Click
 * handlers find the clicked item from the sender's Tag or DataContext, run the matching command
 * and mark the press handled.
 */
using CarParking.FeeClient.Models;
using CarParking.FeeClient.ViewModels;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Threading;
using System;

namespace CarParking.FeeClient.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Title is assigned on Loaded, after InitializeComponent has applied the markup, so the
        // branding title replaces any Title set there.
        Loaded += (_, _) => Title = FeeClientBranding.ApplicationTitle;
        InitializeComponent();
        // Each lane in Ways is drawn by BuildWayCard (MainWindow.3.axaml.cs).
        var waysItems = this.FindControl<ItemsControl>("WaysItems");
        if (waysItems != null)
            waysItems.ItemTemplate = new FuncDataTemplate<WayInfo>((_, _) => BuildWayCard(), supportsRecycling: true);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is MainViewModel vm)
            {
                vm.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(MainViewModel.WayGridColumns))
                    {
                        ApplyGridColumns(vm.WayGridColumns);
                    }
                };
                // Applies the current value at once, because PropertyChanged only reports later
                // changes.
                ApplyGridColumns(vm.WayGridColumns);
            }
        };
    }

    private void ApplyGridColumns(int columns)
    {
        // Posted so the lookup runs later on the UI thread; if ItemsPanelRoot is not yet a
        // UniformGrid, the call changes nothing.
        Dispatcher.UIThread.Post(() =>
        {
            var itemsControl = this.FindControl<ItemsControl>("WaysItems");
            if (itemsControl?.ItemsPanelRoot is Avalonia.Controls.Primitives.UniformGrid grid)
            {
                // Clamped so a zero or negative setting still gives one column, e.g. 0 becomes 1.
                grid.Columns = Math.Max(1, columns);
            }
        });
    }

    private void WayCard_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        WayInfo? way = null;
        if (sender is Control control)
        {
            // Tag wins over DataContext; a press with neither holding a WayInfo returns early and
            // stays unhandled.
            way = control.Tag as WayInfo ?? control.DataContext as WayInfo;
        }
        if (way is null && sender is Border border)
        {
            way = border.Tag as WayInfo ?? border.DataContext as WayInfo;
        }
        if (way is null)
        {
            return;
        }

        if (DataContext is MainViewModel vm)
        {
            vm.SelectWayCommand.Execute(way);
        }
        // Set even when DataContext is not a MainViewModel, so the press never bubbles to parent
        // controls.
        e.Handled = true;
    }

    private void OcrRow_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        WayOcrRecordItem? record = null;
        if (sender is Control control)
        {
            record = control.Tag as WayOcrRecordItem ?? control.DataContext as WayOcrRecordItem;
        }
        if (record is null)
        {
            return;
        }

        if (DataContext is MainViewModel vm)
        {
            vm.SelectOcrEvidenceCommand.Execute(record);
        }
        e.Handled = true;
    }

    /// <summary>
    /// Each image handler runs its preview command with a null parameter and marks the press
    /// handled.
    /// </summary>
    private void EntryImage_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is MainViewModel vm)
        {
            vm.PreviewEntryImageCommand.Execute(null);
        }
        e.Handled = true;
    }

    private void CaptureImage_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is MainViewModel vm)
        {
            vm.PreviewCaptureImageCommand.Execute(null);
        }
        e.Handled = true;
    }

    private void EvidenceImage_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is MainViewModel vm)
        {
            vm.PreviewEvidenceImageCommand.Execute(null);
        }
        e.Handled = true;
    }
}
