using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using ExcelDataReader;
using ExcelDataReader.Exceptions;
using Microsoft.Extensions.Logging;
using BeltaBex.Services.Downloader;

namespace BeltaBex.Services.PoolData;

/// <summary>
/// Provides functionality to retrieve and initialize pool data.
/// </summary>
/// <remarks>
/// This service acts as an abstraction over the IDownloader instance, allowing
/// for the retrieval of collections of managed pools. It ensures that the pool data
/// is properly initialized and exists to be accessed.
/// </remarks>
/// <param name="downloader">The downloader to use for pools data acquisition.</param>
public class PoolDataService(IDownloader downloader) : IPoolDataService
{
    private static readonly ILogger<PoolDataService> MyLogger = Ioc.Default.GetRequiredService<ILogger<PoolDataService>>();
    private const string RelativeUrl = "pooldata.xlsx";


    /// <summary>
    /// Gets the collection of pools managed by the service.
    /// </summary>
    public IReadOnlyList<PoolData>? PoolData { get; private set; }
    

    /// <summary>
    /// Asynchronously retrieves and initializes the pool data by downloading a data file, reading its content, and parsing it into a collection of pool data entries.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation.</returns>
    /// <remarks>
    /// This method downloads a data file from a specified source, processes its content, and constructs a list of pool data objects.
    /// It relies on the configured downloader service to fetch the data file and uses an Excel data reader for parsing the downloaded stream.
    /// If an error occurs during the download or parsing process, it logs the exception for debugging purposes.
    /// </remarks>
    public async Task InitializeAsync()
    {
        // Download failures are outside the try and propagate to the caller; the stream is
        // disposed when the method ends, after parsing.
        await using var downloadPoolData = await downloader.DownloadFromFastestSource(RelativeUrl);

        try
        {
            using var reader = ExcelReaderFactory.CreateReader(downloadPoolData);
            var result = reader.AsDataSet();

            // Only the first worksheet is read, and its first row is treated as headers.
            PoolData = result.Tables[0].AsEnumerable()
                .Skip(1) // Skip header
                .Select(row => new PoolData
                (
                    row.Field<string>(0),
                    (decimal?)row.Field<double?>(1),
                    (decimal?)row.Field<double?>(2),
                    (decimal?)row.Field<double?>(3)
                ))
                .ToImmutableArray();
        }
        catch (ExcelReaderException exception)
        {
            // Errors are logged, not rethrown, so callers must check PoolData for null after
            // initialization.
            MyLogger.LogError(exception, "Error Excel: {Message}", exception.Message);
        }
        catch (Exception exception)
        {
            MyLogger.LogError(exception, "Error: {Message}", exception.Message);
        }
    }
    
}
