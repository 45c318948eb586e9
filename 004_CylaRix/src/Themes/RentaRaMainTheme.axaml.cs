using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace CylaRix.Themes;

/// <summary>
/// The application's styles on top of FluentTheme: button classes, control themes and the
/// resources the views name.
/// </summary>
public partial class RentaRaMainTheme : Styles
{
    public RentaRaMainTheme()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
