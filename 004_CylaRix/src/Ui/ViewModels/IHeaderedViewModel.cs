namespace CylaRix.Ui.ViewModels;

/// <summary>
/// A page whose header MainViewModel shows as the page title after navigation.
/// </summary>
public interface IHeaderedViewModel
{
    string Header { get; }
}
