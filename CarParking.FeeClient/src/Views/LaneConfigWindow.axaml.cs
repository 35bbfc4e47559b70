/*
 * Window shell without logic of its own; the constructor only loads the layout, whose controls all
 * work through bindings.
 */
using Avalonia.Controls;

namespace CarParking.FeeClient.Views;

public partial class LaneConfigWindow : Window
{
    public LaneConfigWindow()
    {
        // Builds the controls declared in the markup.
        InitializeComponent();
    }
}
