/*
 * Code-behind for the record detail window: clicking the entry or exit photo opens that bitmap,
 * with its label from the bound RecordDetailViewModel, in a preview window owned by this one.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CarParking.FeeClient.ViewModels;

namespace CarParking.FeeClient.Views;

/// <summary>
/// 记录详情窗口。
/// </summary>
public partial class RecordDetailWindow : Window
{
    public RecordDetailWindow()
    {
        InitializeComponent();
    }

    private async void InImage_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // With no view model or no photo, the click is left unhandled and nothing opens.
        if (DataContext is not RecordDetailViewModel vm || vm.InBitmap == null) return;
        // ConfigureAwait(true) resumes on the UI thread, so e.Handled is set there once the
        // preview closes.
        await ImagePreviewWindow.ShowAsync(this, vm.InBitmap, vm.LabelInImage).ConfigureAwait(true);
        e.Handled = true;
    }

    private async void OutImage_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is not RecordDetailViewModel vm || vm.OutBitmap == null) return;
        await ImagePreviewWindow.ShowAsync(this, vm.OutBitmap, vm.LabelOutImage).ConfigureAwait(true);
        e.Handled = true;
    }
}
