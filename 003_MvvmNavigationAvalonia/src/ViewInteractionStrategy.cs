/*
 * Carries out the base class's view operations on Avalonia controls: content goes through
 * ContentControl, data context goes through IDataContextProvider, and actions run on the UI thread
 * dispatcher.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using MvvmNavigation.Avalonia.Core;


namespace MvvmNavigation.Avalonia;

public class ViewInteractionStrategy : IViewInteractionStrategy
{
    public object GetContent(object control)
    {
        if (control == null)
            throw new ArgumentNullException(nameof(control));

        // Any control other than a ContentControl yields null, so the navigating-from call is
        // skipped.
        return (control as ContentControl)?.Content;
    }
    public void SetContent(object control, object content)
    {
        if (control == null)
            throw new ArgumentNullException(nameof(control));

        // Targets that are not a ContentControl are left unchanged without error.
        if (control is ContentControl cContentControl)
            cContentControl.Content = content;
    }

    /// <summary>
    /// Objects without a data context yield null instead of throwing.
    /// </summary>
    public object GetDataContext(object control)
        => control switch
        {
            null => throw new ArgumentNullException(nameof(control)),
            IDataContextProvider cControl => cControl.DataContext,
            _ => null
        };
    public void SetDataContext(object? control, object dataContext)
    {
        if (control == null)
            throw new ArgumentNullException(nameof(control));

        if (control is IDataContextProvider cControl)
            cControl.DataContext = dataContext;
    }

    public void InvokeInUiThread(object control, Action action)
    {
        if (control == null)
            throw new ArgumentNullException(nameof(control));
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        Dispatcher dispatcher = Dispatcher.UIThread;
        // Runs the action inline when already on the UI thread; otherwise it blocks the caller
        // until the dispatcher has run it, so Navigate returns only after the view has been
        // swapped.
        if (dispatcher.CheckAccess())
            action.Invoke();
        else
            dispatcher.InvokeAsync(action).GetAwaiter().GetResult();
    }
}
