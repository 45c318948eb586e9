/*
 * Ties the top menu of the DP pages to project completion state: the view model comes from the
 * service container as data context, and the view listens for TermineButtonClickedEvent on the
 * shared EventAggregator. When one of the six listed DP views reports, the handler works out
 * whether all six are complete, mirrors that into the "JoinPiece" entry and publishes a follow-up
 * event only when that entry changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Events;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Control = Avalonia.Controls.Control;

namespace CylaRix.Ui.Views.Pages.Dp.Menu;

public partial class DpMenuTopView : UserControl
{
    private readonly DpMenuTopViewModel _dpMenuTopViewModel;
    private readonly IProjectManager _projectManager;
    private readonly EventAggregator _eventAggregator;

    /// <summary>
    /// Views whose completion together decides the "JoinPiece" status; "JoinPiece" itself is not in
    /// this list.
    /// </summary>
    private static readonly string[] ViewNames = new[] { "DP1", "DP2", "DP3", "DP6", "DP7", "DP8" };

    public DpMenuTopView()
    {
        DataContext = Ioc.Default.GetService<DpMenuTopViewModel>();

        // Initializes the defined components included in the XAML file.
        InitializeComponent();

        // Throws when the container gave no view model, so later members can use it without null
        // checks.
        _dpMenuTopViewModel = DataContext as DpMenuTopViewModel ?? throw new System.InvalidOperationException("Dp Menu Top service not found.");
        _projectManager = Ioc.Default.GetService<IProjectManager>() ?? throw new System.InvalidOperationException("IProjectManager service not found.");
        _eventAggregator = Ioc.Default.GetService<EventAggregator>() ?? throw new System.InvalidOperationException("EventAggregator service not found.");

        _eventAggregator.Subscribe<TermineButtonClickedEvent>(OnTermineButtonClicked);

        this.Loaded += OnLoadedDpMenuTopViewModel;
        this.Unloaded += OnUnloadedDpMenuTopViewModel;
    }

    private void OnLoadedDpMenuTopViewModel(object? sender, RoutedEventArgs e)
    {

    }

    private void OnUnloadedDpMenuTopViewModel(object? sender, RoutedEventArgs e)
    {
        // Lets the view model react to leaving the page before the handlers are detached.
        _dpMenuTopViewModel.OnNavigatedFrom();
        // Unsubscribe from the events.
        this.Loaded -= OnLoadedDpMenuTopViewModel;
        this.Unloaded -= OnUnloadedDpMenuTopViewModel;
    }

    private void OnTermineButtonClicked(TermineButtonClickedEvent e)
    {
        // The follow-up "JoinPiece" event also stops here if it reaches this handler, so it cannot
        // recurse.
        if (!ViewNames.Contains(e.CurrentView))
        {
            return;
        }

        // A view missing from the dictionary counts as not complete; e.g. DP1 to DP7 true with DP8
        // absent gives false.
        bool allCompleted = ViewNames.All(viewName => _projectManager.CurrentProject.CompletedViewStatuses.ContainsKey(viewName) && _projectManager.CurrentProject.CompletedViewStatuses[viewName]);

        // A missing "JoinPiece" entry reads as false, so nothing is published while the views are
        // incomplete and the entry was never set.
        if ((_projectManager.CurrentProject.CompletedViewStatuses.ContainsKey("JoinPiece") && _projectManager.CurrentProject.CompletedViewStatuses["JoinPiece"]) != allCompleted)
        {
            _eventAggregator.Publish(new TermineButtonClickedEvent("JoinPiece", allCompleted));
            _projectManager.CurrentProject.CompletedViewStatuses["JoinPiece"] = allCompleted;
        }

        // Runs for every listed view, whether or not "JoinPiece" changed.
        _projectManager.NotifyProjectStateChanged();
    }
}
