/*
 * Serializes objects to indented JSON files and reads them back with Newtonsoft.Json. Saves pass
 * through one process-wide semaphore, so only one write runs at a time across all instances, and a
 * write retries every second while another handle locks the target file. Read and conversion
 * failures are logged and turned into null, default or empty strings instead of being thrown.
 */
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeltaBex.Tools;

public class JsonOperations
{
    /// <summary>
    /// Static, so it orders saves from every instance; a count of one makes it a mutual-exclusion
    /// lock.
    /// </summary>
    private static readonly SemaphoreSlim
        Semaphore = new(1, 1);

    private static readonly ILogger<JsonOperations> MyLogger =
        Ioc.Default.GetRequiredService<ILogger<JsonOperations>>();

    public async Task SaveClassToJsonFileAsync<T>(T objectToSave, string filePath)
    {
        // A null object or empty path is logged and ignored; no file is touched.
        if (objectToSave == null)
        {
            MyLogger.LogError("Class object to save is null");

            return;
        }

        if (string.IsNullOrEmpty(filePath))
        {
            MyLogger.LogError("Invalid file path");

            return;
        }

        try
        {
            // Held across both conversion and write, so a second save waits until the first file
            // is closed.
            await Semaphore.WaitAsync();

            var jsonObjectSave = ConvertObjectToJsonString(objectToSave);
            // A failed conversion returns an empty string, which is still written, leaving the
            // file empty.
            await WriteJsonFileAsync(filePath, jsonObjectSave);
        }
        finally
        {
            Semaphore.Release();
        }
    }

    public static string ConvertObjectToJsonString<T>(T objectToSave)
    {
        if (objectToSave == null)
        {
            MyLogger.LogError("Class object to save is null");

            return string.Empty;
        }

        // Indented output that writes null properties; MissingMemberHandling only affects reading.
        var settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include
        };

        try
        {
            return JsonConvert.SerializeObject(objectToSave, settings);
        }
        catch (InvalidOperationException jsonEx)
        {
            MyLogger.LogError("JSON Invalid Operation: {jsonEx.Message}", jsonEx.Message);
        }
        catch (JsonWriterException jsonEx)
        {
            // JsonWriterException derives from JsonException, so it has to be caught first to
            // reach this branch.
            MyLogger.LogError("JSON Writing Error: {Message}", jsonEx.Message);

            return string.Empty;
        }
        catch (JsonException jsonEx)
        {
            MyLogger.LogError("JSON Serialize Errors: {jsonEx.Message}", jsonEx.Message);
        }
        catch (Exception ex)
        {
            MyLogger.LogError("Unexpected Error: {Message}", ex.Message);

            return string.Empty;
        }

        // Reached from the InvalidOperationException and JsonException branches, so every failure
        // ends as an empty string.
        return string.Empty;
    }

    public static JObject? ConvertJsonStringToJsonObject(string inputString)
    {
        try
        {
            return JObject.Parse(inputString);
        }
        catch (JsonException jsonEx)
        {
            // Malformed input gives null and is logged at information level, not as an error.
            MyLogger.LogInformation("JSON Object Parse error: {jsonEx.Message}", jsonEx.Message);

            return null;
        }
    }

    private static async Task WriteJsonFileAsync(string filePath, string jsonString)
    {
        while (true)
            try
            {
                // FileMode.Create truncates an existing file; FileShare.None keeps others from
                // opening it during the write.
                await using var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                await using var sw = new StreamWriter(fs);
                await sw.WriteAsync(jsonString);
                break;
            }
            catch (IOException e)
            {
                // Only lock or sharing errors are retried, with no limit on attempts; any other
                // IOException propagates out through the caller's finally.
                if (IsFileLocked(e))
                {
                    MyLogger.LogWarning("File {filePath} is locked, retrying in 1 second", filePath);
                    await Task.Delay(1000);
                }
                else
                {
                    throw;
                }
            }
    }

    private static bool IsFileLocked(IOException ex)
    {
        // The low 16 bits of the HRESULT hold the Win32 error; e.g. 0x80070020 masks to 32, the
        // sharing violation, and 33 is the lock violation.
        var errorCode = Marshal.GetHRForException(ex) & ((1 << 16) - 1);
        return errorCode == 32 || errorCode == 33;
    }

    /// <summary>
    ///     Loads JSON data from a file, deserializes it into the specified type, and returns an instance of that type.
    ///     Handles exceptions for invalid or inaccessible files, JSON format issues, and other runtime errors.
    /// </summary>
    /// <returns>A deserialized object of the specified type, or null if deserialization or file access fails.</returns>
    public async Task<T?> LoadJsonToClass<T>(string filePath)
    {
        // A missing file is logged as an error and returns default, which is null for reference
        // types, so UserToken substitutes an empty store.
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            MyLogger.LogError("File not found: {filePath}", filePath);

            return default;
        }

        var settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include
        };

        try
        {
            var jsonString = await File.ReadAllTextAsync(filePath);
            // A file holding only the JSON literal null deserializes to null without throwing.
            var tObject = JsonConvert.DeserializeObject<T>(jsonString, settings);

            MyLogger.LogInformation("Loaded from JSON file: {filePath}", filePath);

            return tObject;
        }
        catch (JsonReaderException readerEx)
        {
            MyLogger.LogError("JSON Reader error loading from JSON file: {ex.Message}", readerEx.Message);
        }
        catch (JsonSerializationException serializationEx)
        {
            MyLogger.LogError("JSON Serialization error loading from JSON file: {ex.Message}", serializationEx.Message);
        }
        catch (System.Text.Json.JsonException jsonEx)
        {
            MyLogger.LogError("JSON error loading from JSON file: {ex.Message}", jsonEx.Message);
        }
        catch (IOException ioEx)
        {
            MyLogger.LogWarning("IO Error loading from JSON file: {ex.Message}", ioEx.Message);
        }
        catch (Exception ex)
        {
            MyLogger.LogError("Error loading from file: {ex.Message}", ex.Message);
        }

        // Every caught failure falls through to here, so callers see default rather than an
        // exception.
        return default;
    }
}
