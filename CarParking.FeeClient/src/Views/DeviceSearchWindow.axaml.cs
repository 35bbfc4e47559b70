/*
 * Code-behind for the device search dialog; it only builds the controls declared in its XAML
 * layout.
 */
using Avalonia.Controls;

namespace CarParking.FeeClient.Views;

public partial class DeviceSearchWindow : Window
{
    public DeviceSearchWindow()
    {
        InitializeComponent();
    }
}
