using Avalonia;
using Avalonia.Controls;

namespace CylaRix.Controls.AttachedProperties;

/// <summary>
/// An icon shown at the left of a button's content. The button gets the class "left-icon", whose
/// template in RentaRaMainTheme presents the icon.
/// </summary>
public static class ButtonAssist
{
    public static readonly AttachedProperty<Control?> LeftIconProperty =
        AvaloniaProperty.RegisterAttached<Button, Control?>("LeftIcon", typeof(ButtonAssist));

    static ButtonAssist()
    {
        LeftIconProperty.Changed.AddClassHandler<Button>((button, e) =>
            button.Classes.Set("left-icon", e.NewValue is not null));
    }

    public static Control? GetLeftIcon(Button button) => button.GetValue(LeftIconProperty);

    public static void SetLeftIcon(Button button, Control? value) => button.SetValue(LeftIconProperty, value);
}
