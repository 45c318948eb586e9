/*
 * Hosts a video view for one URI in a maximized window. On load it gives the view model from the
 * container a notification manager and asks it to load the video into the view. The view model's
 * Closing event closes the window. On unload every handler is detached and the video is unloaded.
 * The mouse wheel zooms the player.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using LibVLCSharp.Avalonia;
using CylaRix.Ui.ViewModels;

namespace CylaRix.Ui.Views.Windows;

public partial class VideoPlayer : Window
{
    private readonly Uri _tutorialUri;
    
    /// <summary>
    /// GetRequiredService throws if no VideoPlayerViewModel is registered, so the window cannot be
    /// built without one.
    /// </summary>
    private readonly VideoPlayerViewModel _viewModel = Ioc.Default.GetRequiredService<VideoPlayerViewModel>();

    public VideoPlayer() : this(new Uri("https://downloads.example/videos/video_test.mp4"))
    {
    }
    
    public VideoPlayer(Uri tutorialUri)
    {
        InitializeComponent();
        DataContext = _viewModel;
       _tutorialUri = tutorialUri;

        Loaded += OnVideoPlayerLoaded;
        Unloaded += OnVideoPlayerUnloaded;
    }

    private void OnVideoPlayerLoaded(object? sender, RoutedEventArgs e)
    {
        _viewModel.SetNotificationManager(new WindowNotificationManager(this)
        {
            Position = NotificationPosition.TopRight,
            MaxItems = 2
        });
        
        // Switching to Normal first makes the Maximized assignment a real change, even if the
        // state was already Maximized.
        WindowState = WindowState.Normal;
        WindowState = WindowState.Maximized;
        _viewModel.Closing += OnVideoPlayerClosing;
        _viewModel.LoadVideo(VideoViewer, _tutorialUri);
    }
    
    private void OnVideoPlayerClosing(object? sender, EventArgs e)
    {
        Close();
    }
    
    private void OnVideoPlayerUnloaded(object? sender, RoutedEventArgs e)
    {
        // Detaching here keeps the view model from holding the window or closing it after unload.
        _viewModel.Closing -= OnVideoPlayerClosing;
        _viewModel.UnloadCurrentVideo(VideoViewer);
        Loaded -= OnVideoPlayerLoaded;
        Unloaded -= OnVideoPlayerUnloaded;
    }

    private void OnZoomChanged(object? sender, PointerWheelEventArgs e)
    {
        if (VideoViewer.MediaPlayer is null) return;
        
        // Only the sign of Delta.Y counts, so each wheel step is 0.1: at Scale 1.0 one step up
        // gives 1.1, and the result is clamped to 0–2.5.
        float currentZoom = VideoViewer.MediaPlayer.Scale + (Math.Sign(e.Delta.Y) * 0.1f);
        VideoViewer.MediaPlayer.Scale = Math.Clamp(currentZoom, 0, 2.5f);

    }
}
