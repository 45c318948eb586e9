using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LibVLCSharp.Avalonia;
using LibVLCSharp.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace CylaRix.Ui.ViewModels;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class VideoPlayerViewModel : ViewModelBase
{
    private readonly LibVLC _vlc = new();

    [ObservableProperty]
    private bool _isLoaded;

    [ObservableProperty]
    private bool _isPlaying;

    [ObservableProperty]
    private bool _canSeekForward;

    [ObservableProperty]
    private bool _canSeekBackward;

    [ObservableProperty]
    private uint _videoWidth;

    [ObservableProperty]
    private uint _videoHeight;

    private WindowNotificationManager? _notificationManager;

    public event EventHandler? Closing;

    public void SetNotificationManager(WindowNotificationManager notificationManager)
    {
        _notificationManager = notificationManager;
    }

    [RelayCommand]
    public void CloseVideoPlayer()
    {
        if (Design.IsDesignMode)
        {
            return;
        }

        Closing?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    public void SeekForward(VideoView videoViewer)
    {
        SeekTo(videoViewer, TimeSpan.FromSeconds(10));
    }

    [RelayCommand]
    public void SeekBackward(VideoView videoViewer)
    {
        SeekTo(videoViewer, TimeSpan.FromSeconds(-10));
    }

    private void SeekTo(VideoView videoViewer, TimeSpan time)
    {
        if (Design.IsDesignMode || videoViewer.MediaPlayer is null)
        {
            return;
        }

        var newTimeMilliseconds = videoViewer.MediaPlayer.Time + time.TotalMilliseconds;
        // Keeps the target between 1 ms and one ms before the end, so a jump never lands outside
        // the clip. With Time 5000 and Length 12000, forward gives 15000 and is clamped to 11999;
        // backward from 3000 gives -7000 and becomes 1. A length not yet known (-1 or 0) bounds
        // only the start.
        var lastMilliseconds = videoViewer.MediaPlayer.Length > 1 ? videoViewer.MediaPlayer.Length - 1 : double.MaxValue;
        videoViewer.MediaPlayer.SeekTo(TimeSpan.FromMilliseconds(Math.Clamp(newTimeMilliseconds, 1, lastMilliseconds)));
    }

    [RelayCommand]
    public void PauseOrResumeVideo(VideoView videoViewer)
    {
        if (Design.IsDesignMode || videoViewer.MediaPlayer is null)
        {
            return;
        }

        // Once a clip has ended, Pause alone does not restart it, so the player is stopped and
        // played again to start from the beginning.
        if (videoViewer.MediaPlayer.State == VLCState.Ended)
        {
            videoViewer.MediaPlayer.Stop();
            videoViewer.MediaPlayer.Play();
            return;
        }

        videoViewer.MediaPlayer.Pause();
    }

    public void LoadVideo(VideoView videoViewer, Uri uri)
    {
        if (Design.IsDesignMode)
        {
            return;
        }

        // Stays false until OnVideoParsed sees parsing finish, so controls bound to it wait for
        // the new clip; reset before the task starts, which may finish parsing first.
        IsLoaded = false;
        // we don't care about this task result, as it only returns once the video is fully unloaded, and setting the media player doesn't need to wait for unloading because it will automatically be unloaded.
        _ = Task.Run(() =>
        {
            // Disposed when this task body ends, which is after Play has been handed the media.
            using var media = new Media(_vlc, uri);
            // Caching values are in milliseconds.
            var mediaPlayer = new MediaPlayer(media) { FileCaching = 2048, NetworkCaching = 2048 };
            media.ParsedChanged += OnVideoParsed;
            media.StateChanged += OnVideoStateChanged;
            mediaPlayer.Paused += OnVideoPaused;
            mediaPlayer.Stopped += OnVideoStopped;
            mediaPlayer.Playing += OnVideoPlaying;
            mediaPlayer.Play(media);

            // only set the new media player after it has started playing, so that if the previously loaded video has not yet been unloaded, it'll still run, but as we set mediaPlayer in the UI thread,
            // no re-layout will be triggered while the video is unloading.
            Dispatcher.UIThread.Invoke(() => videoViewer.MediaPlayer = mediaPlayer);
        });
    }

    private void OnVideoStateChanged(object? sender, MediaStateChangedEventArgs e)
    {
        if (e.State != VLCState.Error)
        {
            return;
        }

        if (_notificationManager is null)
        {
            return;
        }

        var title = Localization.locale.Notification_VideoPlayer_Title_UnableToLoad;
        var message = Localization.locale.Notification_VideoPlayer_Description_UnableToLoad;
        var notification = new Notification(title, message, NotificationType.Error, TimeSpan.FromSeconds(5));

        // LibVLC raises events on its own threads, so the notification is shown through the UI
        // dispatcher.
        Dispatcher.UIThread.Post(_ =>
        {
            _notificationManager.Show(notification);
        }, DispatcherPriority.Default);
    }

    private void OnVideoStopped(object? sender, EventArgs e)
    {
        IsPlaying = false;
        // Seeking is allowed only while playing.
        CanSeekBackward = false;
        CanSeekForward = false;
    }

    private void OnVideoPlaying(object? sender, EventArgs e)
    {
        IsPlaying = true;
        CanSeekBackward = true;
        CanSeekForward = true;
    }

    private void OnVideoPaused(object? sender, EventArgs e)
    {
        IsPlaying = false;
        CanSeekBackward = false;
        CanSeekForward = false;
    }

    private void OnVideoParsed(object? sender, MediaParsedChangedEventArgs e)
    {
        // Only a finished parse marks the clip loaded; any other status leaves IsLoaded unchanged.
        if (e.ParsedStatus != MediaParsedStatus.Done)
        {
            return;
        }

        IsLoaded = true;
    }

    public void UnloadCurrentVideo(VideoView videoViewer)
    {
        // The view is detached on the calling thread first so it stops using the player. Disposal
        // then runs in the background.
        var player = videoViewer.MediaPlayer;
        videoViewer.MediaPlayer = null;
        _ = Task.Run(() =>
        {
            if (player is null)
            {
                return;
            }

            if (player.Media is { } media)
            {
                media.ParsedChanged -= OnVideoParsed;
                media.StateChanged -= OnVideoStateChanged;
            }

            // Handlers are removed before Dispose so late events cannot change the button state.
            player.Paused -= OnVideoPaused;
            player.Stopped -= OnVideoStopped;
            player.Playing -= OnVideoPlaying;
            player.Dispose();
        });
    }
}
