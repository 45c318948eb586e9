using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(CylaRix.Tests.TestAppBuilder))]

namespace CylaRix.Tests;

/// <summary>
/// The headless application every [AvaloniaFact] of this assembly runs under.
/// </summary>
public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

public class TestApp : Application
{
}
