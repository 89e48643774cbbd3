/*
 * Empty abstract base that gives view models ObservableObject's property-change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraTor.Desktop.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
