/*
 * Shows a splash window unless an environment variable marks a startup session, then on an idle
 * dispatcher pass creates and starts the coordinator and closes the splash. Startup UI is queued
 * for a later idle pass, and the coordinator is disposed on exit.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Pelrelia;

public partial class App : Application
{
    private Pelrelia.Core.ApplicationCoordinator? coordinator;

    protected override void OnStartup(StartupEventArgs e) {
        base.OnStartup(e);

        // Ordinal comparison, so the value must match exactly, including case.
        bool isStartupSession = string.Equals(
            Environment.GetEnvironmentVariable(global::App.Strings.StringTable.Text0()),
            global::App.Strings.StringTable.Text1(),
            StringComparison.Ordinal);
        Pelrelia.Windows.StartupSplashWindow? splashWindow = null;
        if (!isStartupSession) {
            splashWindow = new Pelrelia.Windows.StartupSplashWindow();
            splashWindow.Show();
        }
        // ApplicationIdle priority lets the splash render before coordinator construction occupies
        // the UI thread.
        _ = Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () => {
            try {
                coordinator = new Pelrelia.Core.ApplicationCoordinator();
                coordinator.Start(allowWhenLaunchedExternally: true);
            } finally {
                splashWindow?.Close();
            }
            // A second idle pass runs startup UI only after the splash has closed.
            _ = Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () => {
                coordinator?.ShowStartupUiIfNeeded();
            });
        });
    }

    protected override void OnExit(ExitEventArgs e) {
        // The coordinator is still null if exit comes before the idle callback assigns it.
        coordinator?.Dispose();
        base.OnExit(e);
    }
}
