using Microsoft.Extensions.Logging;

namespace BeltaBex.Tools;

/// <summary>
/// Static helper that writes an object's public properties to the log, one line per value.
/// </summary>
public abstract class DumpConfig
{
    private static readonly ILogger<DumpConfig> MyLogger = Ioc.Default.GetRequiredService<ILogger<DumpConfig>>();

    /// <summary>
    ///     Log the settings as a list of key-value pairs.
    /// </summary>
    /// <param name="instance">Instance to the data.</param>
    /// <param name="msg">Type the instance of the feedback for sorting it.</param>
    public static void LogProperties(object? instance, string? msg = null)
    {
        // A null instance logs nothing; this also stops the recursion at null nested values.
        if (instance == null)
        {
            return;
        }

        var type = instance.GetType();
        var properties = type.GetProperties();

        // String properties are logged as they are, List<string> properties once per item, and
        // reference types are walked recursively; other value types are skipped.
        foreach (var prop in properties)
        {
            // Skip indexed properties
            if (prop.GetIndexParameters().Length > 0)
            {
                // Reading an indexer without arguments would throw, so indexers are skipped.
                continue;
            }

            var propValue = prop.GetValue(instance);
            var propType = prop.PropertyType;

            // Check if the property value is a string
            if (propType == typeof(string))
            {
                MyLogger.LogInformation("{msg}: {prop.Name}: {propValue}", msg, prop.Name, propValue);
            }
            // Check if the property type is a List<string>
            else if (propType.IsGenericType && propType.GetGenericTypeDefinition() == typeof(List<>) &&
                     propType.GetGenericArguments()[0] == typeof(string))
            {
                // Safe cast because we know it is a List<string>
                var listValue = propValue as List<string>;
                if (listValue != null)
                {
                    foreach (var str in listValue)
                    {
                        MyLogger.LogInformation("{msg}: {prop.Name}: {str}", msg, prop.Name, str);
                    }
                }
            }
            else if (!propType.IsPrimitive && !propType.IsValueType)
            {
                // For nested complex types, recursively call LogProperties
                LogProperties(propValue, msg + "." + prop.Name);
            }
        }
    }
}
