/*
 * Wires a dialog window to a view model taken from the Ioc container: on load it subscribes to the
 * model's close request and calls a static loaded hook, and on unload it calls a static unloaded
 * hook and detaches its own handlers.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Ui.ViewModels.Pages.Account.Dialog;

namespace CylaRix.Ui.Views.Pages.Account.Dialog;

public partial class AccountDialogView : Window
{
    public AccountDialogView()
    {
        InitializeComponent();
        // If the container returns null here, both handlers below return early and do nothing.
        this.DataContext = Ioc.Default.GetService<AccountDialogViewModel>()!;
        Loaded += OnAccountDialogViewLoaded;
        Unloaded += OnAccountDialogViewUnloaded;
    }
    
    private void OnAccountDialogViewLoaded(object? sender, RoutedEventArgs e)
    {
        var viewModel = this.DataContext as AccountDialogViewModel;
        if (viewModel is null)
        {
            return;
        }
        
        // Close the window when the view model requests it.
        viewModel.AccountDialogCloseRequest += (_, _) =>
        {
            Close();
        };
        
        // Called on the type, not on the instance found above.
        AccountDialogViewModel.OnAccountDialogViewModelLoaded();
    }
    
    private void OnAccountDialogViewUnloaded(object? sender, EventArgs e)
    {
        if (this.DataContext is not AccountDialogViewModel)
        {
            return;
        }
        
        AccountDialogViewModel.OnAccountDialogViewModelUnloaded();
        Loaded -= OnAccountDialogViewLoaded;
        Unloaded -= OnAccountDialogViewUnloaded;
    }
}
