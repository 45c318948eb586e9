/*
 * Runs the launcher's startup sequence behind the splash window and shows each step as text
 * through SplashInformation. StartApplication logs every running process, then runs a Velopack
 * update check on a thread-pool task. After that it dumps the configuration, loads user settings
 * and logs the public IP, initializes pool data, refreshes the projects and downloads the PDF
 * templates. Services are resolved from Ioc.Default in field initializers, so the container must
 * be built before this singleton is created. Update, pool and PDF failures are caught, while
 * failures in settings loading or the project refresh propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.PoolData;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;
using BeltaBex.Tools;
using Velopack;
using Velopack.Sources;

namespace CylaRix.Ui.ViewModels.Windows;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class SplashWindowModel : ViewModelBase
{
    // Singleton services
    private static readonly ILogger<SplashWindowModel> _myLogger =
        Ioc.Default.GetService<ILogger<SplashWindowModel>>() ??
        throw new InvalidOperationException("ILogger service not found.");

    /// <summary>
    /// Instance field initializers run before the constructor body, so the constructor can already
    /// read _appConfiguration.
    /// </summary>
    private readonly IUserSettings _userSettings = Ioc.Default.GetService<IUserSettings>() ??
                                                   throw new InvalidOperationException(
                                                       "User Settings service not found.");

    private readonly IProjectManager _projectManager = Ioc.Default.GetService<IProjectManager>() ??
                                                       throw new InvalidOperationException(
                                                           "IProjectManager service not found.");

    private readonly IAppConfiguration _appConfiguration = Ioc.Default.GetService<IAppConfiguration>() ??
                                                           throw new InvalidOperationException(
                                                               "Configuration service not found.");

    private readonly IPoolDataService _poolDataService = Ioc.Default.GetService<IPoolDataService>() ??
                                                         throw new InvalidOperationException(
                                                             "Pool data service service not found.");

    private readonly IPdfDownload _pdfDownload = Ioc.Default.GetService<IPdfDownload>() ??
                                                 throw new InvalidOperationException("PdfDownload not found.");

    /// <summary>
    /// The ObservableProperty generator turns each of these fields into a public property
    /// (SplashInformation, IsProgressBarIsVisible and so on) that raises change notification for
    /// the splash view.
    /// </summary>
    [ObservableProperty] private string? _splashInformation;

    /// <summary>
    /// UpdateMyApp hides the progress bar and shows the download bar, and nothing in this class
    /// swaps them back.
    /// </summary>
    [ObservableProperty] private bool _isProgressBarIsVisible;
    [ObservableProperty] private bool _isDownloadBarIsVisible;
    /// <summary>
    /// Holds a percentage from 0 to 100, first stepped by GetFastestUrl per probed server, then set
    /// by Progress during the download.
    /// </summary>
    [ObservableProperty] private double _downloadBarValue;
    [ObservableProperty] private string? _splashImageBackground;

    public SplashWindowModel()
    {
        IsProgressBarIsVisible = true;
        IsDownloadBarIsVisible = false;
        // The splash image path is read only once, at construction.
        SplashImageBackground = _appConfiguration.AppsConfig.AppSplashImagePath;
    }


    /// <summary>
    ///     Start the Application
    /// </summary>
    public async Task StartApplication()
    {
        _myLogger.LogInformation("Start Application");

        // Splashscreen information
        await ShowSplashScreenInformation("RentaRa 3D Suite Launcher");
        _myLogger.LogInformation("Application Starting");

        // Get OS info
        GetOsInfo();

        // UpdateMyApp starts on a thread-pool thread; the exception rethrown from a failed update
        // check lands here and is only shown, so startup continues.
        try
        {
            await Task.Run(UpdateMyApp);
        }
        catch (Exception ex)
        {
            await ShowSplashScreenInformation("Update Error: " + ex.Message);
        }

        // The dump comes after the update step so that the AppVersion written by UpdateMyApp
        // appears in it.
        DumpConfig.LogProperties(_appConfiguration, "Application configuration Dump");
        await LoadUserSettings();

        // Loading Pool
        await LoadPoolData();

        // Load all projects
        await _projectManager.RefreshAvailableProjectsAsync();

        // Download Pdf
        await DownloadPdfTemplate();

        await ShowSplashScreenInformation("RentaRa 3D Suite Starting");
    }

    /// <summary>
    ///     Initialize the pool data
    /// </summary>
    private async Task LoadPoolData()
    {
        await ShowSplashScreenInformation("Loading pools data");

        try
        {
            // On failure the error is only logged and startup continues with whatever state the
            // pool service holds.
            await _poolDataService.InitializeAsync();
            _myLogger.LogInformation("Loading pools data finished");
        }
        catch (Exception ex)
        {
            _myLogger.LogError(ex, "Loading pool data failed");
        }
    }

    /// <summary>
    ///     Download the PDF Template
    /// </summary>
    private async Task DownloadPdfTemplate()
    {
        await ShowSplashScreenInformation("Downloading Pdf Template");

        try
        {
            // The three templates are fetched one after another inside one try, so a failure on
            // one skips those after it.
            await _pdfDownload.GetPdfTemplate("cerfa_13703-13.pdf");
            await _pdfDownload.GetPdfTemplate("Canvas_DP_Template.pdf");
            await _pdfDownload.GetPdfTemplate("Canvas_FirstPage_Template.pdf");

            _myLogger.LogInformation("Downloading Pdf Template finished");
        }
        catch (Exception ex)
        {
            _myLogger.LogError(ex, "Downloading Pdf Template failed");
        }
    }

    /// <summary>
    ///     Load the user settings
    /// </summary>
    private async Task LoadUserSettings()
    {
        // User Settings
        await ShowSplashScreenInformation("Loading User settings");
        // Not wrapped in a try, so a failure here propagates out of StartApplication.
        await _userSettings.LoadSettingsAsync();
        DumpConfig.LogProperties(_userSettings, "User Settings Dump");

        // The IP is only logged; GetPublicIp reports failures as marker strings instead of
        // throwing.
        var publicIp = await GetPublicIp();
        _myLogger.LogInformation("Public IP: {ip}", publicIp);
    }

    /// <summary>
    ///     Get the public IP Address
    /// </summary>
    /// <returns></returns>
    private static async Task<string> GetPublicIp()
    {
        // Each call creates its own client with a 10-second timeout; hitting the timeout surfaces
        // as TaskCanceledException and yields "timeout".
        using var httpClient = new HttpClient();
        try
        {
            httpClient.Timeout = TimeSpan.FromSeconds(10);
            // The method is static, so it resolves the configuration again instead of using the
            // instance field; a missing service is caught below and returns "unknown".
            return await httpClient.GetStringAsync((Ioc.Default.GetService<IAppConfiguration>() ??
                throw new InvalidOperationException("Configuration service not found.")).AppsConfig.AppPublicIpUrl);
        }
        catch (HttpRequestException ex)
        {
            _myLogger.LogError("HttpRequestException: {ex.Message}", ex.Message);
            if (ex.InnerException != null)
            {
                _myLogger.LogError("Inner exception: {ex.InnerException.Message}", ex.InnerException.Message);
            }

            return "connection problem";
        }
        catch (TaskCanceledException ex)
        {
            _myLogger.LogError("TaskCanceledException (possible timeout): {ex.Message}", ex.Message);
            return "timeout";
        }
        catch (Exception ex)
        {
            _myLogger.LogError("General exception: {ex.Message}", ex.Message);
            return "unknown";
        }
    }

    /// <summary>
    ///     Update the splashscreen information
    /// </summary>
    /// <param name="value"></param>
    private async Task ShowSplashScreenInformation(string? value)
    {
        // Log
        _myLogger.LogInformation("{value}", value);

        // A null message is shown as an empty string.
        SplashInformation = value ?? "";

        // Every status message waits 250 ms so the text stays readable, which adds that delay to
        // each startup step.
        await Task.Delay(250);
    }

    /// <summary>
    /// Update the Application from the web
    /// </summary>
    private async Task UpdateMyApp()
    {
        // Switches the splash from the progress bar to the download bar for the rest of the update
        // step.
        IsProgressBarIsVisible = false;
        IsDownloadBarIsVisible = true;
        DownloadBarValue = 0;

        // Check the fastest Update url
        await ShowSplashScreenInformation("Checking Update Servers");
        var urlList = _appConfiguration.AppsConfig.AppUrlUpdateList;
        var urlUpdateServer = await GetFastestUrl(urlList);
        // An empty result means no server answered successfully, and the update is skipped without
        // a message.
        if (string.IsNullOrEmpty(urlUpdateServer)) return;

        DownloadBarValue = 0;

        // With AllowVersionDowngrade, a feed holding a lower version than the installed one is
        // still applied.
        var updateOptions = new UpdateOptions { AllowVersionDowngrade = true };
        var mgrUpdate = new UpdateManager(urlUpdateServer, updateOptions);

        // IsInstalled is false when the app is not running from a Velopack installation, such as
        // from a build output, so no update is tried.
        if (!mgrUpdate.IsInstalled)
        {
            await ShowSplashScreenInformation("Running from IDE");
            _appConfiguration.AppsConfig.AppVersion = $"Development Version";
            return;
        }

        // put information about current version, version and type in appConfiguration
        switch (mgrUpdate.AppId)
        {
            case "CylaRixAlpha":
                _appConfiguration.AppsConfig.AppVersion = "Alpha - " + mgrUpdate.CurrentVersion;
                break;

            case "CylaRixBeta":
                _appConfiguration.AppsConfig.AppVersion = "Beta - " + mgrUpdate.CurrentVersion;
                break;
        }

        await ShowSplashScreenInformation("Checking for new version");

        UpdateInfo? newVersion = null;
        try
        {
            newVersion = await mgrUpdate.CheckForUpdatesAsync();
        }
        catch (Exception ex)
        {
            _myLogger.LogError("An error has occurred: {e.Message}", ex.Message);
            // Rethrown to the catch in StartApplication, which shows the message.
            throw;
        }

        if (newVersion == null)
        {
            await ShowSplashScreenInformation($"Current: {mgrUpdate.AppId} - {mgrUpdate.CurrentVersion} - No New Version");
        }
        else
        {
            await ShowSplashScreenInformation(
                $"Current: {mgrUpdate.CurrentVersion} - New Version: {newVersion.TargetFullRelease.Version} - Size: {newVersion.TargetFullRelease.Size / 1024 / 1024}Mo");
            DownloadBarValue = 0;

            // Velopack reports the download through Progress as a whole percentage.
            await mgrUpdate.DownloadUpdatesAsync(newVersion, Progress).ConfigureAwait(true);
            await ShowSplashScreenInformation("Download completed");
            await ShowSplashScreenInformation("Restarting the App");
            // Install new version and restart app
            mgrUpdate.ApplyUpdatesAndRestart(newVersion);
        }
    }

    /// <summary>
    /// The update runs off the UI thread, so the bound properties are set through the dispatcher;
    /// InvokeAsync is not awaited, so updates are queued without waiting.
    /// </summary>
    private void Progress(int percent)
    {
        // Force UI thread
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            SplashInformation = $"Downloading ({percent}%)...";
            DownloadBarValue = percent;
        });
    }

    /// <summary>
    /// Return the fastest update url in a url list
    /// </summary>
    /// <param name="urlList"></param>
    /// <returns></returns>
    private async Task<string> GetFastestUrl(List<string> urlList)
    {
        // Resets the bar because probing the servers reuses it as a step counter.
        DownloadBarValue = 0;

        using var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) };
        var urlTimings = new Dictionary<string, long>();
        // Integer division: with 3 URLs each step is 33 and the bar stops at 99. An empty list
        // throws DivideByZeroException, which reaches the catch in StartApplication.
        int downloadBarValueStep = 100 / urlList.Count;
        int downloadBarValue = 0;
        foreach (string url in urlList)
        {
            try
            {
                // The timing covers the whole GET, including reading the response body, which
                // GetAsync buffers by default.
                var sw = Stopwatch.StartNew();
                using var response = await client.GetAsync(url);
                // Non-success responses are neither recorded nor reported.
                if (response.IsSuccessStatusCode)
                {
                    sw.Stop();
                    long elapsedTime = sw.ElapsedMilliseconds;
                    // A URL listed twice makes Add throw ArgumentException, which the general
                    // catch shows as a message.
                    urlTimings.Add(url, elapsedTime);
                    _myLogger?.LogInformation("Website Update Server response time: {elapsedTime:F4}ms", elapsedTime);
                }
            }
            catch (TaskCanceledException ex)
            {
                // Raised when a server takes longer than the 5-second client timeout.
                _myLogger?.LogError("Request to Update Server too slow: {ex}", ex.Message);
                await ShowSplashScreenInformation("Request to Update Server too slow.");
            }
            catch (Exception ex)
            {
                await ShowSplashScreenInformation("Request to Update Server: " + ex.Message + ".");
            }

            // progress
            downloadBarValue += downloadBarValueStep;
            DownloadBarValue = downloadBarValue;
        }

        // Aggregate keeps the pair with the smaller time, e.g. {a: 120, b: 80} gives b. On a tie
        // the later pair in enumeration order wins, because the comparison is strict.
        return urlTimings.Count == 0 ? string.Empty : urlTimings.Aggregate((l, r) => l.Value < r.Value ? l : r).Key;
    }

    /// <summary>
    /// Get the Operating system Information
    /// </summary>
    private void GetOsInfo()
    {
        // Despite the method name, this logs the id, name and main module path of every running
        // process, not OS details.
        foreach (var process in Process.GetProcesses())
        {
            try
            {
                // Reading MainModule can throw Win32Exception for processes under different
                // elevation, which are skipped silently. It can also throw
                // InvalidOperationException for processes that already exited, which are logged as
                // exited.
                string mainModulePath = process.MainModule != null ? process.MainModule.FileName : "Unknown";
                string processInfo =
                    $"ID: {process.Id}, Process: {process.ProcessName}, Path: {mainModulePath}";
                _myLogger.LogInformation("Process Info: {processInfo}", processInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Ignore - Processes are running in different access elevation
            }
            catch (InvalidOperationException)
            {
                string processInfo = $"Process ID: {process.Id} (Exited)";
                _myLogger.LogError("Process Info: {processInfo}", processInfo);
            }
            catch (NullReferenceException)
            {
                string processInfo = $"Process ID: {process.Id}, Process: {process.ProcessName} (Null Reference)";
                _myLogger.LogError("Process Info: {processInfo}", processInfo);
            }
        }
    }
}
