/*
 * Returns a downloaded resource as a Stream, optionally reporting progress as a double.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace BeltaBex.Services.Downloader
{
    public interface IDownloader
    {
        Task<Stream> DownloadFromFastestSource(string relativePath, IProgress<double> progress = null);
    }
}
