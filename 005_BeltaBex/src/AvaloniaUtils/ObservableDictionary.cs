using Avalonia.Collections;

namespace BeltaBex.AvaloniaUtils;

/// <summary>
/// A dictionary that raises collection and property change notifications; Newtonsoft fills it like
/// any dictionary.
/// </summary>
public class ObservableDictionary<TKey, TValue> : AvaloniaDictionary<TKey, TValue> where TKey : notnull
{
}
