/*
 * Resolves the main view model from the service container, uses it as both the data context and
 * the host's content, and ties its navigation hooks and the notification setup to the window's
 * load and unload events.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.DependencyInjection;
using BeltaBex.Helpers;
using CylaRix.Ui.ViewModels;
using System;

namespace CylaRix.Ui.Views.Windows;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        DataContext = Ioc.Default.GetService<MainViewModel>();
        // If the container has no MainViewModel registered, both the data context and the host
        // content stay null.
        MainViewHost.Content = DataContext;
        Loaded += OnLoadedMainWindow;
        Unloaded += OnUnloadedMainWindow;
    }

    private void OnLoadedMainWindow(object? sender, RoutedEventArgs e)
    {
        (this.DataContext as MainViewModel)?.OnNavigatedTo(null);
        NotificationHelper.Initialize(this);
        WindowState = WindowState.Normal;
        WindowState = WindowState.Maximized;
    }

    private void OnUnloadedMainWindow(object? sender, EventArgs e)
    {
        (this.DataContext as MainViewModel)?.OnNavigatingFrom();
        // Both handlers are detached, so a later load of the window does not run them again.
        Loaded -= OnLoadedMainWindow;
        Unloaded -= OnUnloadedMainWindow;
    }
}
