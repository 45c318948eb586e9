using System;

namespace MvvmNavigation.Avalonia.Abstractions;

/// <summary>
///     Event parameters that are escalated when a navigation action occurs
/// </summary>
public class NavigationEventArgs : EventArgs
{
    /// <summary>
    ///     Initialization
    /// </summary>
    /// <param name="view">The view to navigate</param>
    /// <param name="viewModel">The viewModel to navigate</param>
    /// <param name="navigationKey">The key for navigation during registration</param>
    /// <param name="navigationArg">The value of the second parameter is the value passed during the navigation process</param>
    public NavigationEventArgs(
        object view,
        object viewModel,
        object navigationKey,
        object navigationArg)
    {
        // Values are stored as given; none of them are checked for null.
        View = view;
        ViewModel = viewModel;
        // Typed as object although Navigate always passes the string key.
        NavigationKey = navigationKey;
        // Null when navigating without an argument.
        NavigationArg = navigationArg;
    }

    #region Property

    /// <summary>
    ///     The view to navigate
    /// </summary>
    public object View { get; }

    /// <summary>
    ///     The viewModel to navigate
    /// </summary>
    public object ViewModel { get; }

    /// <summary>
    ///     The key for navigation during registration
    /// </summary>
    public object NavigationKey { get; }

    /// <summary>
    ///     The value of the second parameter is the value passed during the navigation process,
    ///     which is sent to the ViewModel of the navigated View.
    /// </summary>
    public object NavigationArg { get; }

    #endregion
}
