// Stand-in for the Hardcodet.NotifyIcon.Wpf package, which NuGet does not serve here: it holds only
// what TrayIconService calls and hands the work on to H.NotifyIcon.Wpf.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification;

public enum BalloonIcon
{
    None,
    Info,
    Warning,
    Error
}

public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
{
    public TaskbarIcon()
    {
        // An icon made in code, not in XAML, shows in the tray only once it is created here.
        ForceCreate(enablesEfficiencyMode: false);
    }

    public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
    {
        var icon = symbol switch
        {
            BalloonIcon.Info => NotificationIcon.Info,
            BalloonIcon.Warning => NotificationIcon.Warning,
            BalloonIcon.Error => NotificationIcon.Error,
            _ => NotificationIcon.None
        };
        ShowNotification(title, message, icon);
    }
}
