using System;
using System.Diagnostics;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.ProjectManager;

namespace CylaRix.Ui.ViewModels.Pages.Dp.Dialog;

/// <summary>
/// Follows the PDF generator: each report gives the document being made and the overall progress
/// from 0 to 1, shown here from 0 to 100.
/// </summary>
[RegisterViewModel(ServiceLifetime.Transient)]
public partial class PdfExportDialogViewModel : ViewModelBase
{
    private readonly ILogger<PdfExportDialogViewModel> _myLogger =
        Ioc.Default.GetService<ILogger<PdfExportDialogViewModel>>()
        ?? throw new InvalidOperationException("ILogger service not found.");

    private IPdfGenerator PdfGenerator { get; } = Ioc.Default.GetService<IPdfGenerator>()
                                                  ?? throw new InvalidOperationException("PdfGenerator service not found.");

    private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>()
                                                      ?? throw new InvalidOperationException("IProjectManager service not found.");

    public event EventHandler? PdfExportDialogCloseRequest;

    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private double _progress;

    /// <summary>
    /// The reporter is created here, on the UI thread, so its reports reach the bound properties
    /// on that thread.
    /// </summary>
    public void OnPdfExportDialogViewModelLoaded()
    {
        _myLogger.LogInformation("Loaded Pdf Export Dialog View");
        PdfGenerator.SetProgressReporter(new Progress<Tuple<string, double>>(value =>
        {
            StatusMessage = value.Item1;
            Progress = value.Item2 * 100;
        }));
    }

    public void OnPdfExportDialogViewModelUnloaded()
    {
        _myLogger.LogInformation("Unloaded Pdf Export Dialog View");
    }

    [RelayCommand]
    private void Close()
    {
        PdfExportDialogCloseRequest?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Opens the combined document of the current project with the system viewer, once it exists.
    /// </summary>
    [RelayCommand]
    private void ViewPdf()
    {
        var project = ProjectManager.CurrentProject;
        var pdfPath = project is null ? null : Path.Combine(project.FolderPath, $"{project.Name}_CERFA_13703.pdf");
        if (pdfPath is null || !File.Exists(pdfPath))
        {
            _myLogger.LogWarning("No exported PDF to view: {Path}", pdfPath);
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = pdfPath,
            UseShellExecute = true
        });
    }
}
