using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;

namespace BeltaBex.Helpers;

/// <summary>
/// Shows toast notifications in the main window. Calls may come from any thread; they are posted
/// to the UI thread, and do nothing before Initialize.
/// </summary>
public static class NotificationHelper
{
    private static WindowNotificationManager? _notificationManager;

    public static void Initialize(Window window)
    {
        _notificationManager = new WindowNotificationManager(window)
        {
            Position = NotificationPosition.TopRight,
            MaxItems = 3
        };
    }

    public static void ShowNotification(string title, string message, NotificationType type = NotificationType.Information)
    {
        Dispatcher.UIThread.Post(() => _notificationManager?.Show(new Notification(title, message, type)));
    }
}
