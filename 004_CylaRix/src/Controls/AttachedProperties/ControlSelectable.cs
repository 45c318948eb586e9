using Avalonia;
using Avalonia.Controls;

namespace CylaRix.Controls.AttachedProperties;

/// <summary>
/// Set on a selected list item; inherited, so the item's content (e.g. ProjectView) can show it.
/// </summary>
public static class ControlSelectable
{
    public static readonly AttachedProperty<bool> IsSelectedProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>("IsSelected", typeof(ControlSelectable), inherits: true);

    public static bool GetIsSelected(Control control) => control.GetValue(IsSelectedProperty);

    public static void SetIsSelected(Control control, bool value) => control.SetValue(IsSelectedProperty, value);
}
