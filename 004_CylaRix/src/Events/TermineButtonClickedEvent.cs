namespace CylaRix.Events;

/// <summary>
/// Published through the EventAggregator when the "Terminé" button of a view is toggled.
/// CurrentView is the key used in CompletedViewStatuses.
/// </summary>
public record TermineButtonClickedEvent(string CurrentView, bool IsCompleted);
