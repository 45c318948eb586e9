/*
 * Downloads a named template through the injected downloader into a file in the system temp folder
 * and returns that file's path, logging whether a path came back. GetPdfTemplate wraps
 * DownloadPdfTemplateAsync, which resets the private status text and progress value before the
 * copy and marks completion after it.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Services.Downloader;

namespace BeltaBex.Services.PdfProcessing;

public class PdfDownload : IPdfDownload
{
    private readonly IDownloader _downloader = Ioc.Default.GetRequiredService<IDownloader>();
    private static readonly ILogger<PdfDownload> MyLogger = Ioc.Default.GetRequiredService<ILogger<PdfDownload>>();

    private string PdfExportTask { get; set; }

    private double ProgressBarPdf { get; set; }

    public async Task<string> GetPdfTemplate(string template)
    {
        string templatePath = await DownloadPdfTemplateAsync(template);

        if (string.IsNullOrWhiteSpace(templatePath))
        {
            MyLogger.LogInformation("CERFA template is empty");
            PdfExportTask = "Error downloading template";
        }
        else
        {
            MyLogger.LogInformation("{Information}", templatePath);
        }

        return templatePath;
    }

    private async Task<string> DownloadPdfTemplateAsync(string template)
    {
        PdfExportTask = "Downloading CERFA template";
        ProgressBarPdf = 0.0;
        // The callback rounds each reported value to the nearest whole number before storing it.
        Progress<double> progress = new Progress<double>(value =>
        {
            value = Math.Round(value);
            ProgressBarPdf = value;
        });

        // Plain concatenation relies on GetTempPath ending in a separator. File.Create below
        // truncates any existing file of the same name.
        string tempCerfaPath = Path.GetTempPath() + template;

        await using Stream templateCerfa = await _downloader.DownloadFromFastestSource(template, progress);
        await using FileStream fileStream = File.Create(tempCerfaPath);
        await templateCerfa.CopyToAsync(fileStream);

        PdfExportTask = "PDF download completed";

        return tempCerfaPath;
    }
}
