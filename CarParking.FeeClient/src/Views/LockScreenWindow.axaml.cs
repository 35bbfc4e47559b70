/*
 * Code-behind for the lock window, whose constructor only loads the XAML layout.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace CarParking.FeeClient.Views;

public partial class LockScreenWindow : Window
{
    public LockScreenWindow()
    {
        InitializeComponent();
    }
}
