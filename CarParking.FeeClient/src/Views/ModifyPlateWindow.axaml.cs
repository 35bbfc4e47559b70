/*
 * Code-behind for the plate-edit dialog, whose constructor only loads the XAML layout.
 */
using Avalonia.Controls;

namespace CarParking.FeeClient.Views;

public partial class ModifyPlateWindow : Window
{
    public ModifyPlateWindow()
    {
        // Builds the controls and bindings declared in the markup.
        InitializeComponent();
    }
}
