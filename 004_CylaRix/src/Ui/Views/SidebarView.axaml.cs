/*
 * Binds the sidebar control to a SidebarViewModel resolved from Ioc.Default and forwards the
 * control's lifetime to it: loading calls OnNavigatedTo, unloading calls OnNavigatedFrom and
 * detaches the handlers the constructor attached, and the view model's ExitRequested event shuts
 * down a classic desktop application.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.DependencyInjection;
using BeltaBex.Services;
using BeltaBex.Services.ProjectManager;
using CylaRix.Ui.ViewModels;
using EventAggregator = BeltaBex.Services.EventAggregator;

namespace CylaRix.Ui.Views;

public partial class SidebarView : UserControl
{
    private readonly SidebarViewModel _sidebarViewModel;
    private readonly EventAggregator _eventAggregator;
    private readonly IProjectManager _projectManager;

    /// <summary>
    /// Default constructor of the SideBar view class
    /// </summary>
    public SidebarView()
    {
        InitializeComponent();

        // Construction throws InvalidOperationException as soon as any required service is
        // unregistered, so no instance is left partly wired.
        DataContext = Ioc.Default.GetService<SidebarViewModel>() ?? throw new InvalidOperationException("Side Bar service not found.");

        // This cast cannot fail once the line above succeeded, because the service was requested
        // as SidebarViewModel.
        _sidebarViewModel = DataContext as SidebarViewModel ?? throw new InvalidOperationException("Side Bar service not found.");
        _projectManager = Ioc.Default.GetService<IProjectManager>() ?? throw new InvalidOperationException("IProjectManager service not found.");
        _eventAggregator = Ioc.Default.GetService<EventAggregator>() ?? throw new InvalidOperationException("EventAggregator service not found.");

        Loaded += OnLoadedSideBarView;
        Unloaded += OnUnloadedSideBarView;
        _sidebarViewModel.ExitRequested += OnExitRequested;
    }

    /// <summary>
    /// Function called on Loaded
    /// </summary>
    private void OnLoadedSideBarView(object? sender, RoutedEventArgs e)
    {
        _sidebarViewModel.OnNavigatedTo();
    }

    /// <summary>
    /// Function called on Unloaded
    /// </summary>
    private void OnUnloadedSideBarView(object? sender, EventArgs e)
    {
        _sidebarViewModel.OnNavigatedFrom();

        // With these handlers removed, a later Loaded on this same instance no longer calls
        // OnNavigatedTo.
        Loaded -= OnLoadedSideBarView;
        Unloaded -= OnUnloadedSideBarView;
        _sidebarViewModel.ExitRequested -= OnExitRequested;
    }

    /// <summary>
    /// Exit application
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event arguments</param>
    private static void OnExitRequested(object? sender, EventArgs e)
    {
        // Nothing happens under any other lifetime type, and TryShutdown can be cancelled, so exit
        // is not guaranteed.
        if (Application.Current?.ApplicationLifetime is ClassicDesktopStyleApplicationLifetime lifetime) lifetime.TryShutdown();
    }
}
