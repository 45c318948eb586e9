using Avalonia.Controls;

namespace CylaRix.Ui.Views.Pages.Dp.MenuTop;

/// <summary>
/// The CERFA address page; MvvmRegistry pairs it with CerfaViewModel.
/// </summary>
public partial class CerfaView : UserControl
{
    public CerfaView()
    {
        InitializeComponent();
    }
}
