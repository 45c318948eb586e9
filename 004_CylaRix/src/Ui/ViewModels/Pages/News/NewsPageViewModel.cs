namespace CylaRix.Ui.ViewModels.Pages.News;
/// <summary>
/// Empty view model.
/// </summary>
public class NewsPageViewModel : ViewModelBase
{
}
