/*
 * Code-behind for the vehicle list window: double-tapping the grid passes its selected row to the
 * view model's open-card command, like the row's button.
 */
using Avalonia.Input;
using CarParking.FeeClient.ViewModels;
using CarParking.FeeClient.Models;

namespace CarParking.FeeClient.Views;

public partial class CarsWindow : Avalonia.Controls.Window
{
    public CarsWindow()
    {
        InitializeComponent();
    }

    private void OnGridDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (DataContext is not CarsViewModel vm)
        {
            return;
        }

        // Uses the grid's current selection, not the tapped element, so a double-tap anywhere in
        // the grid opens the selected row.
        if (CarsGrid.SelectedItem is not CarRowDto row)
        {
            return;
        }

        vm.OpenCardCommand.Execute(row);
    }
}
