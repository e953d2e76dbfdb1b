/*
 * Owns the notification-area icon and its context menu, turning menu clicks and double-clicks into
 * plain events for the host to handle. It also mirrors the shared AppState into the menu's first
 * item and the tooltip. The constructor builds the menu before the first status update, because
 * UpdateStatus finds the status line by its position in the menu. Every AppState.Changed runs
 * UpdateStatus, which formats one label from a snapshot. Dispose detaches that handler and then
 * disposes the icon.
 */
using Pelrelia.Core;
using Pelrelia.Models;
using Hardcodet.Wpf.TaskbarNotification;

namespace Pelrelia.Tray;

public sealed class TrayIconService : IDisposable
{
    private readonly TaskbarIcon _icon;
    private readonly AppState _appState;

    public event Action? CaptureRequested;
    public event Action? ClipboardRequested;
    public event Action? ToggleOverlayRequested;
    public event Action? SettingsRequested;
    public event Action? HtmlCopierSetupRequested;
    public event Action? ExitRequested;

    public TrayIconService(AppState appState)
    {
        _appState = appState;
        // The tray image comes from BrandAssets, which creates it once and hands the same frozen
        // bitmap to every caller.
        _icon = new TaskbarIcon
        {
            IconSource = BrandAssets.TrayIcon,
            ToolTipText = "Pelrelia"
        };

        // Double-clicking the icon does the same as the Settings menu entry.
        _icon.TrayMouseDoubleClick += (_, _) => SettingsRequested?.Invoke();
        _appState.Changed += UpdateStatus;

        BuildMenu();
        UpdateStatus();
    }

    private void BuildMenu()
    {
        var menu = new System.Windows.Controls.ContextMenu();
        // This must stay the menu's first item, because UpdateStatus rewrites Items[0]. It is
        // disabled so it reads as a label, and its placeholder text is replaced by the
        // constructor's first UpdateStatus call.
        var status = new System.Windows.Controls.MenuItem { Header = "Status: Idle", IsEnabled = false };
        menu.Items.Add(status);
        var legend = new System.Windows.Controls.MenuItem { Header = "Dot: red=capture, orange=working, green=ready, cyan=viewing", IsEnabled = false };
        menu.Items.Add(legend);
        menu.Items.Add(new System.Windows.Controls.Separator());

        var capture = new System.Windows.Controls.MenuItem { Header = "Capture screenshot (Ctrl+Alt+S)" };
        capture.Click += (_, _) => CaptureRequested?.Invoke();
        menu.Items.Add(capture);

        var clipboard = new System.Windows.Controls.MenuItem { Header = "Send clipboard (Ctrl+Alt+V)" };
        clipboard.Click += (_, _) => ClipboardRequested?.Invoke();
        menu.Items.Add(clipboard);

        var toggle = new System.Windows.Controls.MenuItem { Header = "Toggle Overlay" };
        toggle.Click += (_, _) => ToggleOverlayRequested?.Invoke();
        menu.Items.Add(toggle);

        var htmlSetup = new System.Windows.Controls.MenuItem { Header = "Install HTML Copier extension…" };
        htmlSetup.Click += (_, _) => HtmlCopierSetupRequested?.Invoke();
        menu.Items.Add(htmlSetup);

        menu.Items.Add(new System.Windows.Controls.Separator());

        var settings = new System.Windows.Controls.MenuItem { Header = "Settings" };
        settings.Click += (_, _) => SettingsRequested?.Invoke();
        menu.Items.Add(settings);

        var exit = new System.Windows.Controls.MenuItem { Header = "Exit" };
        exit.Click += (_, _) => ExitRequested?.Invoke();
        menu.Items.Add(exit);

        _icon.ContextMenu = menu;
    }

    public void SetVisible(bool visible)
    {
        _icon.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }

    public void ShowBalloon(string title, string message)
    {
        _icon.ShowBalloonTip(title, message, BalloonIcon.Info);
    }

    private void UpdateStatus()
    {
        // Reads the state once through Snapshot, and the menu header and tooltip are both built
        // from that single result.
        var snap = _appState.Snapshot();
        var label = FormatStatusLabel(snap);

        // The header is only updated while a menu exists and its first entry is a MenuItem. The
        // tooltip below is updated either way.
        if (_icon.ContextMenu?.Items.Count > 0 &&
            _icon.ContextMenu.Items[0] is System.Windows.Controls.MenuItem status)
        {
            status.Header = $"Status: {label}";
        }

        _icon.ToolTipText = $"Pelrelia — {label}";
    }

    private static string FormatStatusLabel(AppStateSnapshot snap)
    {
        // A recorded error outranks every indicator status, so the label reads as an error
        // whatever the dot status is.
        if (snap.LastError is not null)
            return "Error (red dot)";

        // Dot statuses not listed here map to null and fall through to the workflow state name at
        // the end.
        var dotLabel = snap.IndicatorStatus switch
        {
            IndicatorDotStatus.CaptureJustMade => "Captured (small red dot)",
            IndicatorDotStatus.Processing => "Processing… (blinking orange)",
            IndicatorDotStatus.Ready => "Hidden mode (green dot) — press Ctrl+Alt+O to view",
            IndicatorDotStatus.Viewing =>
                $"Viewing ({OverlayOpacitySettings.ToPercent(snap.DisplayOverlayOpacity)}%) — Ctrl+Alt Up/Down opacity, O to hide",
            IndicatorDotStatus.Error => "Error (red dot)",
            _ => null
        };

        if (dotLabel is not null)
        {
            // The history position is appended only for Ready and Viewing, and only when there is
            // at least one entry. For example: "Hidden mode (green dot) — press Ctrl+Alt+O to view
            // — 2/5".
            if (snap.HistoryCount > 0 &&
                snap.IndicatorStatus is IndicatorDotStatus.Ready or IndicatorDotStatus.Viewing)
            {
                return $"{dotLabel} — {snap.HistoryPosition}/{snap.HistoryCount}";
            }

            return dotLabel;
        }

        return snap.WorkflowState.ToString();
    }

    public void Dispose()
    {
        // Unsubscribing first stops later state changes from reaching the disposed icon.
        _appState.Changed -= UpdateStatus;
        _icon.Dispose();
    }
}
