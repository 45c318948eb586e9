using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Events;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using BeltaBex.Services;
using BeltaBex.Services.ProjectManager;
using System;

namespace CylaRix.Ui.Views.Pages.Dp.MenuTop;

public partial class FirstPageView : UserControl
{
    private readonly FirstPageViewModel _viewModel;
    private readonly IProjectManager _projectManager;
    private readonly EventAggregator _eventAggregator;

    /// <summary>
    /// Used both as the CompletedViewStatuses key and as the event's view name, so listeners must
    /// match on this exact text.
    /// </summary>
    private const string FirstPageViewName = "FirstPage";

    public FirstPageView()
    {
        // This must run first, because it creates CheckBoxCompleted, which LoadTermineButtonStatus
        // writes to at the end of the constructor.
        InitializeComponent();

        // Resolve ViewModel from the Service Locator (Ioc.Default)
        DataContext = Ioc.Default.GetService<FirstPageViewModel>();
        // GetService returns null for an unregistered type. Throwing here stops construction with
        // a clear message.
        _viewModel = DataContext as FirstPageViewModel
                     ?? throw new InvalidOperationException("FirstPageViewModel not found.");

        // Resolve IProjectManager from Ioc.Default
        _projectManager = Ioc.Default.GetService<IProjectManager>()
                          ?? throw new InvalidOperationException("IProjectManager service not found.");

        // Resolve EventAggregator from Ioc.Default
        _eventAggregator = Ioc.Default.GetService<EventAggregator>()
                           ?? throw new InvalidOperationException("EventAggregator service not found.");

        // Load button color state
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

    /// <summary>
    /// Loads the completion status only for FirstPageViewName
    /// and applies the style accordingly.
    /// </summary>
    private void LoadTermineButtonStatus()
    {
        // Read the flag from CompletedViewStatuses using FirstPageViewName

        bool viewCompleted;
        if (!_projectManager.CurrentProject.CompletedViewStatuses.TryGetValue(FirstPageViewName, out viewCompleted))
        {
            // Default to false if no value is found
            viewCompleted = false;
        }

        // The hidden checkbox drives the Finished button's green and orange classes through XAML
        // bindings. This runs only from the constructor, so later changes to the project's
        // statuses are not picked up here.
        this.CheckBoxCompleted.IsChecked = viewCompleted;
    }

    /// <summary>
    /// Toggles the state and updates the completion status for FirstPageViewName.
    /// </summary>
    private void ButtonComplete_OnClick(object? sender, RoutedEventArgs e)
    {
        // Toggle the CheckBox state
        CheckBoxCompleted.IsChecked = !CheckBoxCompleted.IsChecked;
        // If IsChecked were null, the toggle above leaves it null and this reads false. In
        // practice it holds a bool, because LoadTermineButtonStatus always assigns one.
        bool isCompleted = CheckBoxCompleted.IsChecked.GetValueOrDefault();

        // Fire the event to update the ProjectStatusBarView button color.
        // Since the event's ViewName is const, no magic strings.
        _eventAggregator.Publish(new TermineButtonClickedEvent(FirstPageViewName, isCompleted));

        // Persist this status in the project's CompletedViewStatuses
        _projectManager.CurrentProject.CompletedViewStatuses[FirstPageViewName] = isCompleted;

        // Since CompletedViewStatuses is a reference type (Dictionary),
        // we need to notify that the project state has changed.
        _projectManager.NotifyProjectStateChanged();
    }
}
