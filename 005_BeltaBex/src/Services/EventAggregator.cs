namespace BeltaBex.Services;

/// <summary>
/// Passes events between views that do not know each other: each published event goes to every
/// handler subscribed to its type, on the publisher's thread.
/// </summary>
public class EventAggregator
{
    private readonly Dictionary<Type, List<Delegate>> _subscribers = new();
    private readonly object _lock = new();

    public void Subscribe<T>(Action<T> handler)
    {
        lock (_lock)
        {
            if (!_subscribers.TryGetValue(typeof(T), out var handlers))
                _subscribers[typeof(T)] = handlers = new List<Delegate>();
            handlers.Add(handler);
        }
    }

    public void Unsubscribe<T>(Action<T> handler)
    {
        lock (_lock)
        {
            if (_subscribers.TryGetValue(typeof(T), out var handlers))
                handlers.Remove(handler);
        }
    }

    public void Publish<T>(T eventToPublish)
    {
        List<Delegate> handlers;
        lock (_lock)
        {
            if (!_subscribers.TryGetValue(typeof(T), out var subscribed)) return;
            handlers = subscribed.ToList();
        }

        foreach (var handler in handlers.Cast<Action<T>>())
            handler(eventToPublish);
    }
}
