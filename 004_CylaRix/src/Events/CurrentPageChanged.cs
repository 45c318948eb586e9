namespace CylaRix.Events;

/// <summary>
/// Sent through the messenger when a page wants its title shown in the main window. A class,
/// because the messenger only carries reference types.
/// </summary>
public record CurrentPageChanged(string PageTitle);
