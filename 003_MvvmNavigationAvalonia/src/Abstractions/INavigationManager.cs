using System;

namespace MvvmNavigation.Avalonia.Abstractions;

/// <summary>
/// Provides several methods that support navigation similar to UWP.
/// </summary>
/// <remarks>
/// INavigationManager is the abstraction used to perform platform-independent 
/// navigation in MvvmNavigation.Avalonia. It's available by injecting into platform specific 
/// classes like App, or into MvvmNavigation.Avalonia classes like an implementing view model 
/// for the purpose of navigation.
/// </remarks>
public interface INavigationManager
{
    /// <summary>
    /// Occurs when a navigation event is raised, including
    /// forward and backward navigation operations.
    /// </summary>
    event EventHandler<NavigationEventArgs> Navigated;

    /// <summary>
    ///     Get or set current view's key
    /// </summary>
    public string Current { get; set; }

    /// <summary>
    ///     Determines whether current navigation state of an
    ///     INavigationManager can support navigating by the
    ///     specified navigation key.
    /// </summary>
    /// <param name="navigationKey">The specified navigation key
    /// </param>
    /// <returns>True if current navigation state of an
    /// INavigationManager can support navigating by the
    /// specified navigation key; otherwise, false.</returns>
    bool CanNavigate(string navigationKey);

    /// <summary>
    ///     Clears current view in the interface
    ///     (ContentControl.Content = null)
    /// </summary>
    void ClearView();

    /// <summary>
    ///     Navigates to an element through registered key.
    /// </summary>
    /// <param name="navigationKey">
    ///     The specified navigation key used when
    ///     registering navigation.
    /// </param>
    /// <param name="arg">
    ///     The value of the second parameter is the value
    ///     passed during the navigation process, which is
    ///     sent to the ViewModel of the navigated View.
    /// </param>
    /// <exception>
    ///     The ViewModel of the navigated View must implement
    ///     the INavigatedToAware interface and receive this parameter
    ///     as a parameter of the INavigatedToAware.OnNavigatedTo method
    /// </exception>
    /// <exception cref="ArgumentNullException">The key cannot be null</exception>
    /// <exception cref="InvalidOperationException">The key has not been registered</exception>
    void Navigate(string navigationKey, object? arg);
}
