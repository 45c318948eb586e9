using System.Diagnostics;
using BeltaBex.Services.ApplicationConfiguration;

namespace BeltaBex.Services.Downloader;

/// <summary>
/// Downloads static content from the fastest answering server of AppsConfig.StaticContentUrls.
/// </summary>
public class Downloader(IAppConfiguration appConfiguration, HttpClient httpClient) : IDownloader
{
    private static readonly ILogger<Downloader> MyLogger = Ioc.Default.GetRequiredService<ILogger<Downloader>>();

    /// <summary>
    /// Probes every base address, then downloads base + relativePath from the fastest into a
    /// memory stream at position 0; progress goes from 0 to 100. Throws when no server answers or
    /// the download fails.
    /// </summary>
    public async Task<Stream> DownloadFromFastestSource(string relativePath, IProgress<double> progress = null)
    {
        progress?.Report(0);
        var baseUrl = await GetFastestBaseUrl()
                      ?? throw new HttpRequestException("No static content server answered.");
        var url = $"{baseUrl.TrimEnd('/')}/{relativePath.TrimStart('/')}";
        MyLogger.LogInformation("Downloading {Url}", url);

        using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        var totalBytes = response.Content.Headers.ContentLength;

        var memoryStream = new MemoryStream();
        await using var contentStream = await response.Content.ReadAsStreamAsync();
        var buffer = new byte[81920];
        long readBytes = 0;
        int read;
        while ((read = await contentStream.ReadAsync(buffer)) > 0)
        {
            await memoryStream.WriteAsync(buffer.AsMemory(0, read));
            readBytes += read;
            if (totalBytes > 0)
                progress?.Report(readBytes * 100.0 / totalBytes.Value);
        }

        progress?.Report(100);
        memoryStream.Position = 0;
        return memoryStream;
    }

    /// <summary>
    /// Asks every base address at once and returns the first to answer with a success status, or
    /// null when none does.
    /// </summary>
    private async Task<string?> GetFastestBaseUrl()
    {
        var probes = appConfiguration.AppsConfig.StaticContentUrls.Select(async url =>
        {
            try
            {
                var stopwatch = Stopwatch.StartNew();
                using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                MyLogger.LogInformation("Static content server {Url}: {Status} in {Time}ms", url, response.StatusCode, stopwatch.ElapsedMilliseconds);
                return response.IsSuccessStatusCode ? url : null;
            }
            catch (Exception ex)
            {
                MyLogger.LogWarning("Static content server {Url} unreachable: {Message}", url, ex.Message);
                return null;
            }
        }).ToList();

        while (probes.Count > 0)
        {
            var finished = await Task.WhenAny(probes);
            probes.Remove(finished);
            if (await finished is { } url) return url;
        }

        return null;
    }
}
