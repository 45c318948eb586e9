using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CylaRix.Ui.Views.Pages.Dp.MenuTop;

public partial class DeclarantView : UserControl
{
    public DeclarantView()
    {
        // Builds the layout from markup; controls declared there exist only after this call
        // returns.
        InitializeComponent();
    }

    [UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "Avalonia AOT handles XAML at compile-time.", Scope = "member")]
    [UnconditionalSuppressMessage("AOT", "IL3050", Justification = "Avalonia AOT handles XAML at compile-time.", Scope = "member")]
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
