/*
 * Starts the bundled app executable from an app subfolder beside the launcher, waits briefly to
 * see whether it stays up, then shuts the launcher down. OnLoaded drives the flow and awaits
 * LaunchAppAsync, which starts the process and runs WaitBrieflyForApp off the UI thread. ShowError
 * sets _stayOpenForError, so the window stays open until the close button shuts the application
 * down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pelrelia.Launcher;

public partial class SplashWindow : Window
{
    private const int MinSplashMs = 800;
    private const int MaxWaitForAppMs = 12000;
    /// <summary>
    /// Set by ShowError; stops OnLoaded from shutting down, since LaunchAppAsync reports its
    /// failures through ShowError and returns normally.
    /// </summary>
    private bool _stayOpenForError;

    public SplashWindow()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        var started = DateTime.UtcNow;
        try
        {
            await LaunchAppAsync();
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
            return;
        }

        if (_stayOpenForError)
            return;

        // Pads the splash to at least MinSplashMs; for example, a 300 ms launch waits 500 ms more
        // before shutdown.
        var elapsedMs = (int)(DateTime.UtcNow - started).TotalMilliseconds;
        if (elapsedMs < MinSplashMs)
            await Task.Delay(MinSplashMs - elapsedMs);

        Application.Current.Shutdown();
    }

    private void ShowError(string message)
    {
        _stayOpenForError = true;
        LoadingPanel.Visibility = Visibility.Collapsed;
        ErrorPanel.Visibility = Visibility.Visible;
        ErrorText.Text = message;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Application.Current.Shutdown();

    private async Task LaunchAppAsync()
    {
        var launcherDir = AppContext.BaseDirectory;
        var appDir = Path.Combine(launcherDir, "app");
        var appExe = Path.Combine(appDir, "Pelrelia.exe");

        if (!File.Exists(appExe))
        {
            ShowError(
                "Could not find the app files.\n\n" +
                $"Expected:\n{appExe}\n\n" +
                "Re-download the release zip and unzip the full folder.");
            return;
        }

        StatusText.Text = "Launching…";

        var startInfo = new ProcessStartInfo
        {
            FileName = appExe,
            WorkingDirectory = appDir,
            UseShellExecute = false,
        };
        // Child environment variables are only applied because UseShellExecute is false.
        startInfo.Environment["PELRELIA_SKIP_STARTUP_SPLASH"] = "1";

        using var process = Process.Start(startInfo);
        if (process is null)
        {
            ShowError("Process.Start returned null — the app could not be launched.");
            return;
        }

        StatusText.Text = "Starting — check the system tray when ready.";

        // Runs the blocking wait on a pool thread so the splash stays responsive.
        await Task.Run(() => WaitBrieflyForApp(process));

        // Only a nonzero exit during the wait counts as an error; a still-running app or a clean
        // exit lets the launcher close.
        if (process.HasExited && process.ExitCode != 0)
        {
            ShowError(
                $"Pelrelia exited with code {process.ExitCode}.\n\n" +
                $"Check logs in:\n{Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pelrelia", "logs")}");
        }
    }

    private static void WaitBrieflyForApp(Process process)
    {
        if (process.HasExited)
            return;

        try
        {
            // Waits up to MaxWaitForAppMs for the app's message loop to go idle; the exception
            // thrown for a process with no graphical interface is ignored.
            process.WaitForInputIdle(MaxWaitForAppMs);
        }
        catch (InvalidOperationException)
        {
        }

        // Keeps watching for two more seconds, polling every 100 ms, so an early crash is caught
        // before the launcher exits.
        var waitUntil = Environment.TickCount64 + 2000;
        while (Environment.TickCount64 < waitUntil)
        {
            if (process.HasExited)
                return;
            Thread.Sleep(100);
        }
    }
}
