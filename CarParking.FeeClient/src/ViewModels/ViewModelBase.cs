/*
 * Shared base that gives view models ObservableObject property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CarParking.FeeClient.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
