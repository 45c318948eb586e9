namespace MvvmNavigation.Avalonia.Abstractions;

/// <summary>
/// Defines methods to be called as the implementing view model becomes the target for navigation.
/// </summary>
public interface INavigatedToAware
{
    /// <summary>
    /// Called when the implementing view model is navigated to. I.e., the current view model
    /// becomes the target of navigation.
    /// Receives the argument dispatched from the previous view model.
    /// </summary>
    /// <param name="arg">Navigation parameter sent from previous view model</param>
    void OnNavigatedTo(object? arg = null);
}
