using CommunityToolkit.Mvvm.ComponentModel;

namespace CylaRix.Ui.ViewModels;

/// <summary>
/// Base of every view model. [ObservableProperty] and [RelayCommand] need an ObservableObject, and
/// the ViewLocator only builds views for ViewModelBase instances.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
