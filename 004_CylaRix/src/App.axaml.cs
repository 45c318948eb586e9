/*
 * Starts the desktop app. It binds app-settings.json into the app configuration, sets up NLog file
 * and console logging, fills a service collection and builds the global Ioc.Default container. It
 * then shows a splash window, which receives the code that opens the main window. The log path
 * built at startup is kept in _logFile for the shutdown phase. When shutdown is requested, a
 * separate thread shuts NLog down, zips that log and any other .log files in the app data folder,
 * then uploads every .zip there and deletes each one the server accepts. The shutdown phase reads
 * its settings through the same container, so the container must be configured first.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using MvvmNavigation.Avalonia;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Config;
using NLog.Extensions.Logging;
using NLog.Targets;
using Refit;
using BeltaBex.Http;
using BeltaBex.Models.ApplicationConfiguration;
using BeltaBex.Services;
using BeltaBex.Services.AddressLookup;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Services.Downloader;
using BeltaBex.Services.GeoImage;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.PoolData;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.LoginUser;
using BeltaBex.Services.UserApplicationSetting;
using BeltaBex.Services.UserToken;
using CylaRix.Themes;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu;
using CylaRix.Ui.ViewModels.Windows;
using CylaRix.Ui.Views;
using CylaRix.Ui.Views.Windows;

namespace CylaRix;

public partial class App : Application
{
    /// <summary>
    /// Full path of this run's log file. It is empty until OnFrameworkInitializationCompleted
    /// builds it, and the shutdown handler reads it.
    /// </summary>
    private string _logFile = string.Empty;

    /// <summary>
    /// The RelayCommand generator turns this method into a bindable command. With a lifetime other
    /// than the classic desktop one, it does nothing.
    /// </summary>
    [RelayCommand]
    public void QuitCommand()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.Shutdown();
        }
    }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // Makes the App itself the binding source for its XAML, so bindings there can reach its
        // generated command.
        DataContext = this;
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Set Language Traduction
        Localization.locale.Culture = new CultureInfo("fr-fr");

        // Read app-settings.json.
        var configurationBuilder = new ConfigurationBuilder();
        // The file is not marked optional, so Build throws if it is missing.
        configurationBuilder.AddJsonFile("app-settings.json");
        var configuration = configurationBuilder.Build();
        var appConfig = new AppConfigurationModel();
        // Bind copies configuration keys onto the model's matching properties, and keys with no
        // matching property are ignored.
        configuration.Bind(appConfig);
        // Runs after Bind, so it works on the loaded values before the model is registered as the
        // IAppConfiguration singleton.
        appConfig.UpdateAppConfig();

        // Add the splash image path to Resources
        Resources.Add("AppSplashImagePath", appConfig.AppsConfig.AppSplashImagePath);

        ServiceCollection services = new ServiceCollection();

        // Appconfig
        services.AddSingleton<IAppConfiguration>(appConfig);

        // Configuration
        services.AddSingleton<IConfiguration>(_ => configuration);

        // Logger
        var logConfig = new LoggingConfiguration();
        var logPath = appConfig.AppsConfig.AppDataFolderPath;
        // Example: app name "Demo" on machine "PC1" gives "Demo-PC1-<guid>.log". The GUID gives
        // each run its own file, so logs left from earlier runs are not overwritten and can be
        // zipped at shutdown.
        var logfile = appConfig.AppsConfig.AppName + "-" + GetCurrentMachineName() + "-" + Guid.NewGuid() + ".log";
        _logFile = Path.Combine(logPath, logfile);
        var logfileTarget = new FileTarget("logfile") { FileName = _logFile };
        var logconsole = new ColoredConsoleTarget("logconsole");
        logfileTarget.Layout =
            "[${date:format=yyyy-MM-dd HH\\:mm\\:ss}][${level:uppercase=true}][${logger}][${callsite}][${callsite-linenumber}][${exception:format=ToString,StackTrace}][${message}]";
        logconsole.Layout =
            "${date:format=yyyy-MM-dd HH\\:mm\\:ss} - ${level:uppercase=true} - Class:${logger:shortName=true:padding=-35} - Method:${callsite:className=false:padding=-35} - Line:${callsite-linenumber:padding=-5} - ${message}";
        // Both targets take Info through Fatal, so Trace and Debug events reach no target.
        logConfig.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, logfileTarget);
        logConfig.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, logconsole);
        LogManager.Configuration = logConfig;
        services.AddLogging(loggingBuilder =>
        {
            loggingBuilder.ClearProviders();
            // Trace lets every level pass the Microsoft logging filter, which leaves the level
            // decision to the NLog rules above.
            loggingBuilder.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);
            loggingBuilder.AddNLog(logConfig);
        });

        // Avalonia design mode check
        if (Design.IsDesignMode)
        {
            // Running in Design Mode, register a design-specific service.
            services.AddSingleton<IUserSettings, DesignTimeUserSettings>();
        }
        else
        {
            // Running at runtime, register the actual service implementation.
            services.AddSingleton<IUserSettings, UserSettingsJson>();
        }

        #region Services

        services.AddSingleton<IProjectManager, ProjectManagerJson>();
        services.AddSingleton<IFileManager, FileManager>();
        services.AddSingleton<IPdfDocumentsCreator, PdfDocumentsCreator>();
        services.AddSingleton<IPdfDownload, PdfDownload>();
        services.AddSingleton<IPdfFieldsCreator, PdfFieldsCreator>();
        services.AddSingleton<IPdfGenerator, PdfGenerator>();
        services.AddSingleton<IPdfHelper, PdfHelper>();
        services.AddSingleton<IPdfShapesManager, PdfShapesManager>();
        // One shared client for the address lookup and the downloader.
        services.AddSingleton(new HttpClient());
        services.AddTransient<IAddressLookup, AddressLookup>();
        services.AddSingleton<IGeoImage, GeoImageService>();

        // Registers the code-page encodings that .NET does not include by default, so
        // Encoding.GetEncoding can return them by code page or name.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        services.AddSingleton<IPoolDataService, PoolDataService>();

        // Sign-in: login, register and refresh go to the authentication server; data calls go
        // through AutoRefreshHttpMessageHandler, which renews an expired access token first. One
        // token store serves them all.
        services.AddSingleton<IUserToken, UserToken>();
        services.AddRefitClient<ILoginUserService>()
            .ConfigureHttpClient(client => client.BaseAddress = new Uri(appConfig.AppsConfig.AppAuthenticationBaseUrl));
        services.AddRefitClient<IRegisterUserService>()
            .ConfigureHttpClient(client => client.BaseAddress = new Uri(appConfig.AppsConfig.AppAuthenticationBaseUrl));
        services.AddRefitClient<IRefreshTokenService>()
            .ConfigureHttpClient(client => client.BaseAddress = new Uri(appConfig.AppsConfig.AppAuthenticationBaseUrl));
        // Transient because the HTTP client factory needs a fresh handler instance for each
        // handler pipeline it builds.
        services.AddTransient<AutoRefreshHttpMessageHandler>();
        services.AddRefitClient<IDataService>()
            .ConfigureHttpClient(client => client.BaseAddress = new Uri(appConfig.AppsConfig.AppDataServerBaseUrl))
            .AddHttpMessageHandler<AutoRefreshHttpMessageHandler>();

        // Runs before the provider is built, so its registrations become part of the container.
        MvvmRegistry.RegisterViewModels(services);

        services.AddSingleton<IDownloader, Downloader>();

        var mvvmNavigation = new MvvmNavigationManager();
        // The same instance is registered and also kept in a local, so it can receive its view
        // mappings after the container is built.
        services.AddSingleton(mvvmNavigation);

        services.AddSingleton<EventAggregator>();
        #endregion

        // Ioc.Default does not see anything added to services after this point.
        Ioc.Default.ConfigureServices(services.BuildServiceProvider());

        mvvmNavigation.RegisterFromMapping(MvvmRegistry.ViewModelToViewTypeMap);

        // Resolved only after the container exists. The null-forgiving operator relies on
        // AddLogging above having registered ILogger<>.
        var myLogger = Ioc.Default.GetService<ILogger<App>>()!;
        myLogger.LogInformation("Start Splash screen");
        // Measures the time from here until the main window has been shown.
        var splashScreenWatch = System.Diagnostics.Stopwatch.StartNew();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // This subscription is what sends the logs at exit. Without a desktop lifetime,
            // neither the splash nor the upload happens.
            desktop.ShutdownRequested += OnApplicationShutdownRequested;
            var viewModel = new SplashWindowModel();
            // When this code runs, desktop.MainWindow moves from the splash to the new window, and
            // the time since the stopwatch started is logged.
            var splashWindow = new SplashWindow(() =>
            {
                var mainWindow = new MainWindow();
                desktop.MainWindow = mainWindow;
                mainWindow.Show();
                mainWindow.Focus();

                splashScreenWatch.Stop();
                myLogger.LogInformation("End Splash screen: {Time}ms", splashScreenWatch.ElapsedMilliseconds);
            }, viewModel);
            // The splash is the main window first, so the desktop lifetime has a window to track
            // while startup finishes.
            desktop.MainWindow = splashWindow;
            splashWindow.Show();
            splashWindow.Focus();
        }

        base.OnFrameworkInitializationCompleted();
    }

    public void OnApplicationShutdownRequested(object? sender,
        ShutdownRequestedEventArgs shutdownRequestedEventArgs)
    {
        // The upload runs on a separate thread that blocks on Wait. The handler returns at once
        // and does not cancel the shutdown.
        new System.Threading.Thread(_ => { ShutdownNLog(_logFile).Wait(); }).Start();
    }

    private static string GetCurrentMachineName()
    {
        try
        {
            // Environment.MachineName can throw InvalidOperationException when the name cannot be
            // read. The fallback keeps the log file name buildable.
            return Environment.MachineName;
        }
        catch (Exception)
        {
            return "unknown";
        }
    }

    private async Task ShutdownNLog(string logfile)
    {
        try
        {
            // Flushes and closes the NLog targets first, so the file holds every entry and is no
            // longer being written when it is zipped. Errors from here on go to the console
            // because logging is off.
            LogManager.Shutdown();
            await CreateZipFile(logfile);
            await SendAllZipFiles();
        }
        catch (Exception e)
        {
            Console.WriteLine(@"Error during log shutdown and upload: " + e.Message);
        }
    }

    private static async Task CreateZipFile(string logFilePath)
    {
        try
        {
            // A run that never wrote a log has nothing to zip.
            if (!File.Exists(logFilePath)) return;

            // FileMode.Create overwrites a .zip of the same name. The archive writes its directory
            // into this stream when it is disposed at the end of its using block.
            await using var zipToCreate = new FileStream(logFilePath + ".zip", FileMode.Create);
            using (var archive = new ZipArchive(zipToCreate, ZipArchiveMode.Create))
            {
                try
                {
                    // The entry name is only the file name, without folders.
                    archive.CreateEntryFromFile(logFilePath, Path.GetFileName(logFilePath));
                }
                catch (IOException ex)
                {
                    Console.WriteLine(@"Zip IO Exception: " + ex.Message);
                    // The log is kept, to be zipped again at the next shutdown.
                    return;
                }
            }

            // Reached only when the entry was added. The archive is already closed here, so the
            // zip is complete before its source is removed.
            File.Delete(logFilePath);
        }
        catch (Exception e)
        {
            Console.WriteLine(@"Error zipping log file: " + e.Message);
        }
    }

    private async Task SendAllZipFiles()
    {
        var appConfig = Ioc.Default.GetService<IAppConfiguration>() ??
                        throw new InvalidOperationException("Configuration service not found.");
        var directoryPath = appConfig.AppsConfig.AppDataFolderPath;

        // Zips .log files still in the folder first, such as a log whose zipping failed at an
        // earlier shutdown, so they are included when the .zip files are listed.
        await ZipAllLogs(directoryPath);
        var zipFileNames = Directory.EnumerateFiles(directoryPath, "*.zip");
        var errorSentFile = 0;

        foreach (var zipFileName in zipFileNames)
        {
            // Stops once three uploads have returned false. Exceptions caught below do not add to
            // this count.
            if (errorSentFile > 2) break;
            try
            {
                // A false result leaves the zip in place, so it is tried again at the next
                // shutdown.
                if (!await SendZipFile(zipFileName))
                {
                    errorSentFile++;
                    Console.WriteLine($@"Unable to send log file to server: {zipFileName}");
                    continue;
                }

                Console.WriteLine($@"Sending Log File: {zipFileName}");
                DeleteFile(zipFileName);
                Console.WriteLine($@"Zip File Deleted: {zipFileName}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($@"Failed to send {zipFileName}: {ex.Message}");
            }
        }
    }

    private async Task ZipAllLogs(string directoryPath)
    {
        // Only the top folder is searched. CreateZipFile catches its own errors, so one bad file
        // does not stop the rest.
        var logFiles = Directory.EnumerateFiles(directoryPath, "*.log");
        foreach (var logFile in logFiles) await CreateZipFile(logFile);
    }

    private static async Task<bool> SendZipFile(string zipFileName)
    {
        // A missing file counts as a failed upload toward the caller's limit.
        if (!File.Exists(zipFileName)) return false;

        try
        {
            var auth = Convert.ToBase64String(
                Encoding.UTF8.GetBytes("<UPLOAD_CREDENTIALS>"));
            var uploadFileName = Path.GetFileName(zipFileName);

            // A new client with its own 60-second timeout, not the shared HttpClient from the
            // container. A timeout throws, ends in the catch below and returns false.
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(60);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", auth);

            using var content = new MultipartFormDataContent();
            // Open the file as a stream
            await using var fileStream = File.OpenRead(zipFileName);

            // Create StreamContent from the file stream
            var fileContent = new StreamContent(fileStream);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The name and file name are quoted by hand, giving a form field named file whose file
            // name is the zip's own name.
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"file\"",
                FileName = "\"" + uploadFileName + "\""
            };

            // Add the file content to the multipart content
            content.Add(fileContent);
            // The upload address is read from the container on each call.
            var uploadUrl = (Ioc.Default.GetService<IAppConfiguration>() ??
                             throw new InvalidOperationException("Configuration service not found.")).AppsConfig.AppLogUploadUrl;

            // Send the file using HttpClient
            var response = await client.PostAsync(uploadUrl, content);

            if (!response.IsSuccessStatusCode)
            {
                // The response body is read only to show the server's error text on the console.
                var message = await response.Content.ReadAsStringAsync();
                Console.WriteLine($@"Web Server Error:" + message);
                return false;
            }

            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }
    }

    private static void DeleteFile(string filePath)
    {
        try
        {
            File.Delete(filePath);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
