/*
 * Keeps registered navigation entries in an in-memory dictionary keyed by navigation key, and
 * rejects null keys and null entries.
 */
using System;
using System.Collections.Generic;

namespace MvvmNavigation.Avalonia.Core;

internal class DefaultDataStorage : IDataStorage
{
    private readonly IDictionary<string, NavigationData> _navigationDataByKey
        = new Dictionary<string, NavigationData>();

    public void Add(string key, NavigationData navigationData)
    {
        if (key == null)
            throw new ArgumentNullException(nameof(key));
        if (navigationData == null)
            throw new ArgumentNullException(nameof(navigationData));

        // Assigning through the indexer replaces an existing entry instead of throwing;
        // NavigationManagerBase.Register checks IsExist first.
        _navigationDataByKey[key] = navigationData;
    }

    public bool IsExist(string key)
    {
        if (key == null)
            throw new ArgumentNullException(nameof(key));

        return _navigationDataByKey.ContainsKey(key);
    }

    public NavigationData Get(string key)
    {
        if (key == null)
            throw new ArgumentNullException(nameof(key));

        // An unregistered key throws KeyNotFoundException, so callers test IsExist before calling
        // Get.
        return _navigationDataByKey[key];
    }
}
