using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BeltaBex.Services.PdfProcessing;

/// <summary>
/// Provides functionality for managing files.
/// This class is responsible for handling file operations such as deletion with retry logic in case of failures.
/// </summary>
public class FileManager : IFileManager
{
    /// <summary>
    /// Deletes a file at the specified path, with a retry mechanism in case of failure.
    /// </summary>
    /// <param name="filePath">The path of the file to be deleted.</param>
    /// <returns>A task that represents the asynchronous file deletion process. The task result contains a boolean value indicating whether the file deletion was successful.</returns>
    public async Task<bool> DeleteFile(string filePath)
    {
        var attempts = 0;
        
        // At most two delete attempts; the loop also exits as soon as the file no longer exists,
        // including a successful delete or a path that never existed.
        while (File.Exists(filePath) && attempts < 2)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (IOException ex)
            {
                MyLogger.LogError("Failed to delete file: {ErrorMessage}", ex.Message);
                // The one-second pause gives another process time to release its handle before the
                // retry.
                await Task.Delay(1000);
            }
            catch (UnauthorizedAccessException ex)
            {
                MyLogger.LogError("File is being used by another process: {ErrorMessage}", ex.Message);
                await Task.Delay(1000);
            }

            attempts++;
        }

        // A missing file counts as success whether this call deleted it or it was already absent;
        // the failure message states three attempts, but the loop allows only two.
        if (File.Exists(filePath))
        {
            MyLogger.LogError("Failed to delete file after 3 attempts");
            return false;
        }
        MyLogger.LogInformation("File deleted successfully");
        return true;
    }
    
    /// <summary>
    /// Static and resolved at type initialization, so the logger must be registered in Ioc.Default
    /// before the first use of FileManager.
    /// </summary>
    private static readonly ILogger<FileManager> MyLogger = Ioc.Default.GetRequiredService<ILogger<FileManager>>();
}
