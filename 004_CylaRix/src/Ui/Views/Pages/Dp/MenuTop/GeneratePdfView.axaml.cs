using Avalonia.Controls;
using Avalonia.Interactivity;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;

namespace CylaRix.Ui.Views.Pages.Dp.MenuTop;

/// <summary>
/// The "export PDF" page of the DP menu. Its DataContext is the GeneratePdfViewModel shown by the
/// menu, to which load and unload are passed on.
/// </summary>
public partial class GeneratePdfView : UserControl
{
    public GeneratePdfView()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        (DataContext as GeneratePdfViewModel)?.OnLoaded();
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        (DataContext as GeneratePdfViewModel)?.OnUnloaded();
    }
}
