using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Events;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using BeltaBex.Services;
using BeltaBex.Services.ProjectManager;

namespace CylaRix.Ui.Views.Pages.Dp.MenuTop;

public partial class DeclarantView : UserControl
{
    private readonly DeclarantViewModel _viewModel;
    private readonly IProjectManager _projectManager;
    private readonly EventAggregator _eventAggregator;
    private readonly CheckBox _checkBoxCompleted;

    /// <summary>
    /// Key for both CompletedViewStatuses and the published event; the sidebar's Declarant button
    /// follows this exact string.
    /// </summary>
    private const string DeclarantViewName = "Declarant";

    public DeclarantView()
    {
        // Builds the layout from markup; controls declared there exist only after this call
        // returns.
        InitializeComponent();

        DataContext = Ioc.Default.GetService<DeclarantViewModel>();
        _viewModel = DataContext as DeclarantViewModel ??
                     throw new InvalidOperationException("DeclarantViewModel not found.");

        _projectManager = Ioc.Default.GetService<IProjectManager>() ??
                          throw new InvalidOperationException("IProjectManager service not found.");

        _eventAggregator = Ioc.Default.GetService<EventAggregator>() ??
                           throw new InvalidOperationException("EventAggregator service not found.");

        _checkBoxCompleted = this.FindControl<CheckBox>("CheckBoxCompleted") ??
                             throw new InvalidOperationException("CheckBoxCompleted not found.");

        // A view with no entry in CompletedViewStatuses counts as not finished.
        _checkBoxCompleted.IsChecked =
            _projectManager.CurrentProject.CompletedViewStatuses.TryGetValue(DeclarantViewName, out var isCompleted)
            && isCompleted;
    }

    [UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "Avalonia AOT handles XAML at compile-time.", Scope = "member")]
    [UnconditionalSuppressMessage("AOT", "IL3050", Justification = "Avalonia AOT handles XAML at compile-time.", Scope = "member")]
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        _viewModel.OnInitialized();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        _viewModel.OnLoaded();
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        _viewModel.OnUnloaded();
    }

    /// <summary>
    /// Keeps an e-mail box's keystrokes from the page-wide save: the address is saved only once its
    /// check passes, when the box loses focus.
    /// </summary>
    private void EmailTextBox_OnTextChanged(object? sender, TextChangedEventArgs e) => e.Handled = true;

    private void ButtonComplete_OnClick(object? sender, RoutedEventArgs e)
    {
        // Toggles the finished state, tells the listeners and saves it in the current project.
        _checkBoxCompleted.IsChecked = !_checkBoxCompleted.IsChecked;
        var isChecked = _checkBoxCompleted.IsChecked.GetValueOrDefault();
        _eventAggregator.Publish(new TermineButtonClickedEvent(DeclarantViewName, isChecked));

        _projectManager.CurrentProject.CompletedViewStatuses[DeclarantViewName] = isChecked;
        _projectManager.NotifyProjectStateChanged();
    }
}
