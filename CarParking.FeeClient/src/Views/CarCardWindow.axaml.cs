/*
 * Code-behind for the vehicle card window; only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia;

namespace CarParking.FeeClient.Views;

public partial class CarCardWindow : Window
{
    public CarCardWindow()
    {
        InitializeComponent();
    }
}
