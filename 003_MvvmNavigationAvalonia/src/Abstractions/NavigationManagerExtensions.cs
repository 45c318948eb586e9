/*
 * Lets callers navigate by key alone by forwarding a null argument to the two-argument Navigate.
 */
namespace MvvmNavigation.Avalonia.Abstractions;

public static class NavigationManagerExtensions
{
    public static void Navigate(
        this INavigationManager navigationManager,
        string navigationKey)
    {
        navigationManager.Navigate(navigationKey, null);
    }
}
