/*
 * Logging settings, where LogLevel holds level names as strings for the default, System and
 * Microsoft categories.
 */
namespace BeltaBex.Models.ApplicationConfiguration;
public class LoggingConfig
{
    public LogLevelConfig LogLevel { get; set; } = new();
}

public class LogLevelConfig
{
    public string Default { get; set; } = string.Empty;
    public string System { get; set; } = string.Empty;
    public string Microsoft { get; set; } = string.Empty;
}
