/*
 * Shows a modal dialog with a title and message. ShowAsync builds the window, awaits ShowDialog on
 * the owner, then reads Confirmed. Only the OK handler sets Confirmed, so Cancel or any other
 * close leaves it false.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CarParking.FeeClient.Localization;

namespace CarParking.FeeClient.Views;

/// <summary>通用确认 / 信息对话框，替代系统 MessageBox。</summary>
public partial class ConfirmWindow : Window
{
    /// <summary>用户是否点了“确认”按钮。</summary>
    public bool Confirmed { get; private set; }

    public ConfirmWindow()
    {
        InitializeComponent();
    }

    public ConfirmWindow(string title, string message, string? okText = null, bool danger = true)
        : this()
    {
        var loc = LocalizationService.Instance;
        Title = title;
        MessageText.Text = message;
        // Localized labels replace the fixed text written in the markup.
        CancelButton.Content = loc["Common.Cancel"];
        // A null, empty or whitespace okText falls back to the localized confirm label.
        OkButton.Content = string.IsNullOrWhiteSpace(okText) ? loc["Common.Confirm"] : okText;
        if (!danger)
        {
            // The markup gives OK the Danger class, so plain dialogs must remove it.
            OkButton.Classes.Remove("Danger");
        }
    }

    /// <summary>以模态方式显示，返回是否点击了确认。</summary>
    public static async Task<bool> ShowAsync(Window owner, string title, string message,
        string? okText = null, bool danger = true)
    {
        var dlg = new ConfirmWindow(title, message, okText, danger);
        await dlg.ShowDialog(owner);
        return dlg.Confirmed;
    }

    private void Ok_OnClick(object? sender, RoutedEventArgs e)
    {
        // Set before Close so ShowAsync sees true after the dialog returns.
        Confirmed = true;
        Close();
    }

    private void Cancel_OnClick(object? sender, RoutedEventArgs e) => Close();
}
