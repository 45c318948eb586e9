using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace BeltaBex.Tools;

/// <summary>
/// Opens the platform file picker on the desktop main window and returns a local path or an empty
/// string.
/// </summary>
public abstract class PickerSelector
{
    private static readonly ILogger<PickerSelector> MyLogger = Ioc.Default.GetRequiredService<ILogger<PickerSelector>>();

    /// <summary>
    ///     Creates a file picker to select an image file from supported formats.
    /// </summary>
    /// <returns>
    ///     A task representing the asynchronous operation, containing the selected file path
    ///     if an image file is selected, or an empty string if no file is selected.
    /// </returns>
    public static async Task<string> FileImagePickerSelector()
    {
        // Outside a classic desktop lifetime, or before a main window exists, there is nothing to
        // host the dialog, so it returns empty.
        if (Application.Current is not { ApplicationLifetime: IClassicDesktopStyleApplicationLifetime desktop } ||
            desktop.MainWindow is null)
        {
            return string.Empty;
        }

        // ConfigureAwait(true) resumes on the UI thread, which Avalonia UI access afterwards
        // requires.
        return await FileImagePickerSelector(desktop).ConfigureAwait(true);
    }

    public static async Task<string> FileImagePickerSelector(IClassicDesktopStyleApplicationLifetime desktop)
    {
        if (desktop.MainWindow == null)
        {
            return string.Empty;
        }

        var outFile = await FilePickerSelector(desktop, "Open an Image", FilePickerFileTypes.ImageAll)
            .ConfigureAwait(true);
        MyLogger.LogInformation("Selected file: {selectedFile}", outFile);

        return outFile;
    }

    /// <summary>
    ///     Opens a file picker dialog to allow the user to select a file based on specified options.
    /// </summary>
    /// <returns>
    ///     The path of the selected file as a string. Returns an empty string if no file is selected.
    /// </returns>
    private static async Task<string> FilePickerSelector(IClassicDesktopStyleApplicationLifetime desktop,
        string titleWindow, FilePickerFileType fileTypeFilter)
    {
        if (desktop.MainWindow is null)
        {
            return string.Empty;
        }

        try
        {
            var storageProvider = desktop.MainWindow.StorageProvider;

            var fpOptions = new FilePickerOpenOptions
            {
                Title = titleWindow,
                FileTypeFilter = new[] { fileTypeFilter }
            };

            var selectedFile = await storageProvider.OpenFilePickerAsync(fpOptions);

            // Only exactly one selection gives a path; cancelling gives an empty list and so an
            // empty string.
            return selectedFile.Count == 1 ? selectedFile[0].Path.LocalPath : string.Empty;
        }
        catch (Exception e)
        {
            MyLogger.LogError("Error in FilePickerSelector: {e.Message}", e.Message);

            // Failures give no path, as cancelling does.
            return string.Empty;
        }
    }
}
