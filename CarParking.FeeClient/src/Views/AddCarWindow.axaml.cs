/*
 * Code-behind that only loads the dialog's markup, with no logic of its own.
 */
using Avalonia.Controls;

namespace CarParking.FeeClient.Views;

public partial class AddCarWindow : Window
{
    public AddCarWindow()
    {
        // Builds the controls and bindings declared in the markup.
        InitializeComponent();
    }
}
