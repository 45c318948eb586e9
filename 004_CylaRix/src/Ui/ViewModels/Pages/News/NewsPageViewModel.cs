using CylaRix.Ui.Tools.ApplicationLogger;

namespace CylaRix.Ui.ViewModels.Pages.News;
/// <summary>
/// Empty view model; the logger import is currently unused.
/// </summary>
public class NewsPageViewModel : ViewModelBase
{
}
