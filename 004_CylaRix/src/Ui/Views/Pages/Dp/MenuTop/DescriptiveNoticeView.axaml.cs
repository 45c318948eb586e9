/*
 * Code-behind for the notice page that gets its view model, project manager and event aggregator
 * from the default IoC container, throwing if any is missing, and passes the initialized, loaded
 * and unloaded lifecycle calls on to the view model. The completion checkbox starts from the
 * current project's stored status, and each click flips it, publishes the new state and saves it
 * to the project.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Events;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using BeltaBex.Services;
using BeltaBex.Services.ProjectManager;

namespace CylaRix.Ui.Views.Pages.Dp.MenuTop;

public partial class DescriptiveNoticeView : UserControl
{
    private readonly DescriptiveNoticeViewModel _viewModel;
    private readonly IProjectManager _projectManager;
    private readonly EventAggregator _eventAggregator;

    /// <summary>
    /// This key is used both for the published event and as the key in the project's completion
    /// dictionary.
    /// </summary>
    private const string NoticeViewName = "Notice";

    public DescriptiveNoticeView()
    {
        InitializeComponent();

        DataContext = Ioc.Default.GetService<DescriptiveNoticeViewModel>();
        _viewModel = DataContext as DescriptiveNoticeViewModel ??
                     throw new InvalidOperationException("DescriptiveNoticeViewModel not found.");

        _projectManager = Ioc.Default.GetService<IProjectManager>() ??
                          throw new InvalidOperationException("IProjectManager service not found.");

        _eventAggregator = Ioc.Default.GetService<EventAggregator>() ??
                           throw new InvalidOperationException("EventAggregator service not found.");
        
        // Runs after InitializeComponent, so CheckBoxCompleted already exists when it is set.
        LoadTermineButtonStatus();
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

    private void LoadTermineButtonStatus()
    {
        // A view with no stored entry counts as not completed, so the checkbox starts unchecked.
        CheckBoxCompleted.IsChecked =
            _projectManager.CurrentProject.CompletedViewStatuses.TryGetValue(NoticeViewName,
                out var isCompleted)
            && isCompleted;
    }
    
    private void ButtonComplete_OnClick(object? sender, RoutedEventArgs e)
    {
        // Invert the toggle when finished state is toggled by the user.
        CheckBoxCompleted.IsChecked = !CheckBoxCompleted.IsChecked;

        // IsChecked is nullable, so a null state is published and saved as false.
        var isChecked = CheckBoxCompleted.IsChecked.GetValueOrDefault();
        _eventAggregator.Publish(new TermineButtonClickedEvent(NoticeViewName, isChecked));

        // Save this change in the current project.
        _projectManager.CurrentProject.CompletedViewStatuses[NoticeViewName] = isChecked;
        // Comes after the dictionary write, so anything reacting to the notification sees the new
        // value.
        _projectManager.NotifyProjectStateChanged();
    }
}
