namespace CylaRix.Ui.ViewModels;

/// <summary>
/// Marks a view model that takes part in navigation. It holds no member: nothing calls one.
/// </summary>
public interface INavigationHintsAware
{
}
