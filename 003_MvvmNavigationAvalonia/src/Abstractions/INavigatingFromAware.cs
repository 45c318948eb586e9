namespace MvvmNavigation.Avalonia.Abstractions;

/// <summary>
/// Defines methods to be called before /when leaving an implementing view model
/// is the target for navigation away.
/// </summary>
public interface INavigatingFromAware
{
    /// <summary>
    /// Called when the implementing view model is navigated away. I.e., the current view model
    /// is being navigated away from.
    /// </summary>
    public void OnNavigatingFrom()
    { }
}
