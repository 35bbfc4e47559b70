/*
 * Opens a modal dialog that shows a bitmap enlarged over an owner window: ShowAsync builds the
 * window, fills in the title, image and hint, then awaits its closing, while the key and pointer
 * handlers close it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CarParking.FeeClient.Localization;
using System;
using System.Threading.Tasks;

namespace CarParking.FeeClient.Views;

public partial class ImagePreviewWindow : Window
{
    public ImagePreviewWindow()
    {
        InitializeComponent();

        KeyDown += (_, e) =>
        {
            if (e.Key is Key.Escape or Key.Return or Key.Space)
            {
                Close();
                e.Handled = true;
            }
        };
    }

    public static async Task ShowAsync(Window owner, Bitmap bitmap, string title)
    {
        // Returns at once, showing nothing, when either the bitmap or the owner is null.
        if (bitmap == null || owner == null) return;

        var loc = LocalizationService.Instance;
        var win = new ImagePreviewWindow();
        var t = string.IsNullOrWhiteSpace(title) ? loc["Preview.Title"] : title;
        win.Title = t;
        win.TitleText.Text = t;
        win.PreviewImage.Source = bitmap;
        win.HintText.Text = loc["Preview.CloseHint"];
        await win.ShowDialog(owner);
    }

    /// <summary>
    /// Wired to the root panel in the markup, so a press anywhere on the content closes the
    /// preview.
    /// </summary>
    private void Root_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        Close();
        e.Handled = true;
    }
}
