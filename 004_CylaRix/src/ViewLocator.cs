/*
 * Builds a view for a view model by looking up its runtime type in the registry map and creating
 * the mapped view.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using CylaRix.Ui.ViewModels;

namespace CylaRix;

/// <summary>
/// Given a view model, returns the corresponding view if possible.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control Build(object? data)
    {
        var type = data?.GetType();
            
        // The lookup uses the exact type, so a derived view model without its own entry gets the
        // text block.
        if (type is not null && MvvmRegistry.ViewModelToViewTypeMap.TryGetValue(type, out var viewType))
        {
            return (Control)Activator.CreateInstance(viewType)!;
        }
        
        return new TextBlock { Text = "View Not Found For ViewModel " + type };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
