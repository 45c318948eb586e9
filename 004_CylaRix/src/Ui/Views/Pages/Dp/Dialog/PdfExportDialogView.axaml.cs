/*
 * Hosts the PDF export dialog, resolving its view model from the service container, passing the
 * window's load and unload to it, and closing when it asks.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Ui.ViewModels.Pages.Dp.Dialog;
using System;

namespace CylaRix.Ui.Views.Pages.Dp.Dialog;

public partial class PdfExportDialogView : Window
{
    public PdfExportDialogView()
    {
        InitializeComponent();

        // With no registration GetService returns null, and both handlers then return early.
        DataContext = Ioc.Default.GetService<PdfExportDialogViewModel>();

        Loaded += OnPdfExportDialogViewLoaded;
        Unloaded += OnPdfExportDialogViewUnloaded;
    }

    private void OnPdfExportDialogViewLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not PdfExportDialogViewModel viewModel)
            return;

        // Subscribed first so a close request raised during loading still closes the window.
        viewModel.PdfExportDialogCloseRequest += (_, _) => Close();
        viewModel.OnPdfExportDialogViewModelLoaded();
    }

    private void OnPdfExportDialogViewUnloaded(object? sender, EventArgs e)
    {
        if (DataContext is not PdfExportDialogViewModel viewModel)
            return;

        viewModel.OnPdfExportDialogViewModelUnloaded();

        // Reached only when the data context is the view model.
        Loaded -= OnPdfExportDialogViewLoaded;
        Unloaded -= OnPdfExportDialogViewUnloaded;
    }
}
