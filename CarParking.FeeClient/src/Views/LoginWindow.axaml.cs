/*
 * Code-behind for the login window, whose constructor only loads the XAML layout; the view model
 * does the login and raises LoginSucceeded, on which App opens the main window.
 */
using Avalonia.Controls;

namespace CarParking.FeeClient.Views;

public partial class LoginWindow : Window
{
    public LoginWindow()
    {
        InitializeComponent();
    }
}
