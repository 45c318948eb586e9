/*
 * Avalonia navigation manager that sets up the base class with the Avalonia view strategy and an
 * in-memory store, and takes only a ContentControl as the frame.
 */
using Avalonia.Controls;
using MvvmNavigation.Avalonia.Core;
using MvvmNavigation.Avalonia.Abstractions;

namespace MvvmNavigation.Avalonia;

/// <summary>
///     Implementation of MvvmNavigation.Avalonia abstraction for Avalonia
/// </summary>
public class MvvmNavigationManager : NavigationManagerBase, INavigationManager
{
    public MvvmNavigationManager()
    {
        Initialize(
            new ViewInteractionStrategy(),
            new DefaultDataStorage());
    }

    /// <summary>
    /// Must be called before Navigate or ClearView, because the dispatcher call rejects a null
    /// frame.
    /// </summary>
    public void SetTargetContentControl(ContentControl frameControl)
    {
        base.SetTargetContentControl(frameControl);
    }
}
