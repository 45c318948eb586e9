using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CylaRix.Tests;

/// <summary>
/// Starts the LocalServices stand-in (stubs/LocalServices, built with the tests) once for the test
/// run, unless one already answers on its address, and stops it when the run ends.
/// </summary>
public static class LocalServices
{
    public const string BaseUrl = "http://127.0.0.1:5080";

    private static readonly Lazy<bool> Started = new(Start);

    // The stand-in was built with the tests, in the same configuration.
#if DEBUG
    private const string Configuration = "Debug";
#else
    private const string Configuration = "Release";
#endif

    public static void EnsureStarted() => _ = Started.Value;

    private static bool Start()
    {
        if (Answers()) return true;

        // The build output may lie outside the repository; this source file does not.
        var root = Path.GetFullPath(Path.Combine(SourceFolder(), "..", ".."));
        var process = Process.Start(new ProcessStartInfo("dotnet",
            ["run", "--no-build", "-c", Configuration, "--project", Path.Combine(root, "stubs", "LocalServices")])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => process.Kill(true);

        var watch = Stopwatch.StartNew();
        while (watch.Elapsed < TimeSpan.FromSeconds(30))
        {
            if (Answers()) return true;
            if (process.HasExited) throw new InvalidOperationException("LocalServices stopped at start.");
            Thread.Sleep(200);
        }

        throw new TimeoutException("LocalServices did not answer on " + BaseUrl);
    }

    private static string SourceFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;

    private static bool Answers()
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            return client.GetAsync(BaseUrl + "/updates").Result.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
