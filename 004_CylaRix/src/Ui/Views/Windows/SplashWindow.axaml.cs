/*
 * Shows a splash screen while the model's startup work runs, then invokes the supplied main action
 * and closes itself.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CylaRix.Ui.ViewModels.Windows;

namespace CylaRix.Ui.Views.Windows;

public partial class SplashWindow : Window
{
    private readonly Action _mainAction;
    private readonly SplashWindowModel _splashWindowModel;

    public SplashWindow()
    {
    }

    public SplashWindow(Action mainAction, SplashWindowModel splashWindowModel)
    {
        _mainAction = mainAction;
        _splashWindowModel = splashWindowModel;
        InitializeComponent();

        DataContext = _splashWindowModel;
        // Stream an Icon.
        using var stream =
            Avalonia.Platform.AssetLoader.Open(new Uri("avares://CylaRix/Assets/Icon/2024_EldanixIconAppBeta.ico"));

        // If the asset stream is null, the window keeps its default icon.
        if (stream == null) return;

        var avaloniaBitmap = new Avalonia.Media.Imaging.Bitmap(stream);
        Icon = new WindowIcon(avaloniaBitmap);
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Queues startup instead of running it inside OnOpened.
        Dispatcher.UIThread.Post(StartApplication);
    }

    private async void StartApplication()
    {
        // The model is null when the parameterless constructor was used, so startup work is
        // skipped and the window just closes.
        if (_splashWindowModel != null)
        {
            await _splashWindowModel.StartApplication();
        }

        // The main action runs before Close, so the next window opens before the splash
        // disappears.
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            _mainAction?.Invoke();
            Close();
        });
    }
}
