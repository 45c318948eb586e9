using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;

[assembly: AvaloniaTestApplication(typeof(CylaRix.Tests.TestAppBuilder))]
// One App for the whole run: its start configures Ioc.Default, which can be done once per process.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
// The test classes share the App's singletons (current project, navigation): they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CylaRix.Tests;

/// <summary>
/// The headless application every [AvaloniaFact] of this assembly runs under: the real CylaRix App,
/// which reads app-settings.json from the test output and joins the services as the program does.
/// </summary>
public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // The App keeps its logs and user settings under ApplicationData/<AppName> and the projects under
        // MyDocuments/<AppName>/project (TestServices.ProjectsFolder): temporary folders here.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(TestServices.Root, "config")).FullName);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Directory.CreateDirectory(Path.Combine(TestServices.Root, "documents")).FullName);
        // As Program.BuildAvaloniaApp, with Skia drawing so that bitmaps hold their pixels (the map
        // image tests read them back).
        return AppBuilder.Configure<App>()
            .WithInterFont()
            .UseReactiveUI()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }
}
