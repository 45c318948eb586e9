/*
 * Implements a toggle button as a user control: each click on the inner button named "button"
 * flips IsChecked. IsChecked binds two-way by default, so the new state reaches any bound source,
 * while Text, IsGreen and IsOrange are one-way inputs for the markup to use. The click handler is
 * wired when Initialized fires, not directly in the constructor, so the named button can be found
 * in the loaded markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

namespace CylaRix.Controls;

public partial class MenuToggleButtonControl : UserControl
{
    public static readonly StyledProperty<string> TextProperty = AvaloniaProperty.Register<MenuToggleButtonControl, string>(nameof(Text),
        defaultValue: string.Empty, inherits: false, defaultBindingMode: BindingMode.OneWay);
    public string Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Two-way by default so that toggling through the button writes the new value back to a bound
    /// view model without extra binding settings.
    /// </summary>
    public static readonly StyledProperty<bool> IsCheckedProperty = AvaloniaProperty.Register<MenuToggleButtonControl, bool>(nameof(IsChecked),
        defaultValue: false, inherits: false, defaultBindingMode: BindingMode.TwoWay);
    public bool IsChecked
    {
        get => GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    public static readonly StyledProperty<bool> IsGreenProperty = AvaloniaProperty.Register<MenuToggleButtonControl, bool>(nameof(IsGreen),
        defaultValue: false, inherits: false, defaultBindingMode: BindingMode.OneWay);
    public bool IsGreen
    {
        get => GetValue(IsGreenProperty);
        set => SetValue(IsGreenProperty, value);
    }


    public static readonly StyledProperty<bool> IsOrangeProperty = AvaloniaProperty.Register<MenuToggleButtonControl, bool>(nameof(IsOrange),
        defaultValue: false, inherits: false, defaultBindingMode: BindingMode.OneWay);
    public bool IsOrange
    {
        get => GetValue(IsOrangeProperty);
        set => SetValue(IsOrangeProperty, value);
    }



    public MenuToggleButtonControl()
    {
        // Subscribed before InitializeComponent runs, so the lookup happens once the markup exists
        // and the handler is attached each time the control is initialized.
        Initialized += (_, _) => {
            var btn = this.FindControl<Button>("button");
            btn.Click += Button_Click;
        };

        InitializeComponent();
    }

    private void Button_Click(object? sender, RoutedEventArgs e)
    {
        // Each click inverts the current value, so two clicks restore the original state.
        IsChecked = !IsChecked;
    }
}
