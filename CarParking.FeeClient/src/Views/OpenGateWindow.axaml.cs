/*
 * Code-behind for the open-gate dialog, whose constructor only loads the XAML layout; the view
 * model records the chosen open type and raises CloseRequested.
 */
using Avalonia.Controls;

namespace CarParking.FeeClient.Views;

public partial class OpenGateWindow : Window
{
    public OpenGateWindow()
    {
        InitializeComponent();
    }
}
