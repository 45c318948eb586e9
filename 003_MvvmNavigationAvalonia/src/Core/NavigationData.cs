/*
 * Pairs the two factories a navigation key resolves to, one creating the view model and one
 * creating the view; neither may be null.
 */
using System;

namespace MvvmNavigation.Avalonia.Core;

public sealed class NavigationData
{
    public NavigationData
    (
        Func<object> viewModelFunc,
        Func<object> viewFunc
    )
    {
        ViewModelFunc =
            viewModelFunc ?? throw new ArgumentNullException(nameof(viewModelFunc));
        ViewFunc =
            viewFunc ?? throw new ArgumentNullException(nameof(viewFunc));
    }

    public Func<object> ViewFunc { get; }
    public Func<object> ViewModelFunc { get; }
}
