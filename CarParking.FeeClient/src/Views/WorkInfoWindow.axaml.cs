/*
 * Code-behind for the shift summary dialog, whose content comes entirely from XAML bindings.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CarParking.FeeClient.Views
{
    public partial class WorkInfoWindow : Window
    {
        public WorkInfoWindow()
        {
            // No DataContext is set here, so bindings stay empty until the caller assigns one.
            InitializeComponent();
        }
    }
}
