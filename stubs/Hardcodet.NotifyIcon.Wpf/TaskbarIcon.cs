// Stand-in for the Hardcodet.NotifyIcon.Wpf package, which NuGet does not serve here: it holds only
// what TrayIconService calls and hands the work on to H.NotifyIcon.Wpf.
using System.Windows.Media.Imaging;
using H.NotifyIcon;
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
    private BitmapSource? _iconSource;

    public TaskbarIcon()
    {
        // An icon made in code, not in XAML, shows in the tray only once it is created here.
        ForceCreate(enablesEfficiencyMode: false);
    }

    // H.NotifyIcon's own IconSource reopens a BitmapImage from its UriSource, which a bitmap read
    // from a stream lacks; this one turns the bitmap into an .ico and sets Icon from it.
    public new BitmapSource? IconSource
    {
        get => _iconSource;
        set
        {
            _iconSource = value;
            Icon = value is null ? null : new System.Drawing.Icon(value.ToStream());
        }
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
