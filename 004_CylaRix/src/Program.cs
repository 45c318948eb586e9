using System;
using Avalonia;
using Avalonia.ReactiveUI;
using Velopack;

namespace CylaRix;

sealed class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            // Velopack runs before Avalonia because it may handle install or update hooks and exit
            // or restart the process here. With auto-apply on, a pending update is applied at this
            // point.
            VelopackApp.Build().SetAutoApplyOnStartup(true).Run();
            
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            Console.WriteLine(@"Unhandled exception: " + ex);
            // Rethrown after printing so the process still ends with the exception.
            throw;
        }
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    private static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .With(new MacOSPlatformOptions() { DisableDefaultApplicationMenuItems = true })//MacOs
            .WithInterFont()
            .UseReactiveUI()
            .LogToTrace();
}
