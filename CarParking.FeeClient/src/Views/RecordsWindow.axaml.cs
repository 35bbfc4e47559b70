/*
 * Forwards a double-tap on the records grid to the view model's detail command with the selected
 * row, matching each row's detail button.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CarParking.FeeClient.ViewModels;

namespace CarParking.FeeClient.Views;

public partial class RecordsWindow : Window
{
    public RecordsWindow()
    {
        InitializeComponent();
    }

    private void OnGridDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Without this view model or a selected row, the tap is ignored.
        if (DataContext is not RecordsViewModel vm) return;
        if (Grid.SelectedItem is not Models.RecordRowDto row) return;
        vm.OpenDetailCommand.Execute(row);
    }
}
