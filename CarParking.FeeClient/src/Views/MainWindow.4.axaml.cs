using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CarParking.FeeClient.ViewModels;

namespace CarParking.FeeClient.Views;

public partial class MainWindow : Window
{
}
