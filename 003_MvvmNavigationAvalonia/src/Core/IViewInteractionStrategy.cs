using System;

namespace MvvmNavigation.Avalonia.Core;

/// <summary>
///     Abstraction of a strategy related to memory interface control
/// </summary>
public interface IViewInteractionStrategy
{
    /// <summary>
    ///     Get interface content (ContentControl.Content)
    /// </summary>
    /// <param name="control">An interface control</param>
    /// <returns>Content instance</returns>
    object GetContent(object control);

    /// <summary>
    ///     Set content to interface content (ContentControl.Content)
    /// </summary>
    /// <param name="control">An interface control</param>
    /// <param name="content">Content instance</param>
    void SetContent(object control, object content);

    /// <summary>
    ///     Get interface DataContext
    /// </summary>
    /// <param name="control">An interface control</param>
    /// <returns>DataContext instance</returns>
    object GetDataContext(object control);

    /// <summary>
    ///     Set interface DataContext
    /// </summary>
    /// <param name="control">An interface control</param>
    /// <param name="dataContext">DataContext instance</param>
    void SetDataContext(object control, object dataContext);

    /// <summary>
    ///     Calls the given delegate on the UI thread
    /// </summary>
    /// <param name="control">An interface control</param>
    /// <param name="action">A delegate method</param>
    void InvokeInUiThread(object control, Action action);
}
