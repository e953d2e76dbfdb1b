/*
 * Starts the WPF application by showing the splash window once base startup has run.
 */
using System.Windows;

namespace Pelrelia.Launcher;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        new SplashWindow().Show();
    }
}
