/*
 * Hosts the settings dialog as a window, taking its view model from the default service container
 * and tying the window's lifecycle to it. On load it wires the view model's close request to
 * closing the window, then calls the view model's load hook. On unload it calls the unload hook
 * and detaches both lifecycle handlers.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Ui.ViewModels.Dialogs;
using System;

namespace CylaRix.Ui.Views.Dialogs
{
    public partial class SettingsDialogView : Window
    {
        public SettingsDialogView()
        {
            InitializeComponent();
            // If no view model is registered, DataContext is null and both lifecycle handlers
            // return without doing anything.
            DataContext = Ioc.Default.GetService<SettingsDialogViewModel>();

            Loaded += OnSettingsDialogViewLoaded;
            Unloaded += OnSettingsDialogViewUnloaded;
        }

        private void OnSettingsDialogViewLoaded(object? sender, RoutedEventArgs e)
        {
            if (DataContext is not SettingsDialogViewModel viewModel)
                return;

            // Requests
            viewModel.SettingsDialogCloseRequest += (_, _) => Close();

            // This runs after the close-request subscription, so a close raised during loading
            // still reaches the window.
            viewModel.OnSettingsDialogViewModelLoaded();
        }

        private void OnSettingsDialogViewUnloaded(object? sender, EventArgs e)
        {
            if (DataContext is not SettingsDialogViewModel viewModel)
                return;

            viewModel.OnSettingsDialogViewModelUnloaded();

            // Removing both handlers here means neither runs again for this window after it is
            // unloaded.
            Loaded -= OnSettingsDialogViewLoaded;
            Unloaded -= OnSettingsDialogViewUnloaded;
        }
    }
}
