/*
 * Contract for storing and looking up navigation entries by string key.
 */
namespace MvvmNavigation.Avalonia.Core;

public interface IDataStorage
{
    void Add(string key, NavigationData navigationData);
    NavigationData Get(string key);
    bool IsExist(string key);
}
