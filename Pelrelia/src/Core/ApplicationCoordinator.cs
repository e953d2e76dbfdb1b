/*
 * Builds every service at startup, joins tray events and global hotkeys to handlers, and runs each
 * screenshot or clipboard request through the same path: licence and API key check, the OpenAI
 * call, then AppState, with the overlay resynced after each step. Start must run before any other
 * member, since nearly all fields stay unset until it does. _config is one shared object: it goes
 * to the settings and setup windows, the overlay and the services, and ApplySettings reads it
 * again after a save. A DispatcherTimer clears the answer history a configured number of minutes
 * after the last answer.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Pelrelia.Browser;
using Pelrelia.Capture;
using Pelrelia.Hotkeys;
using Pelrelia.Licensing;
using Pelrelia.Models;
using Pelrelia.OpenAI;
using Pelrelia.Overlay;
using Pelrelia.Tray;
using Pelrelia.Windows;

namespace Pelrelia.Core;

/// <summary>
/// Creates the program's parts and joins each hotkey and tray item to its job. The windows and
/// services do the work; this class only hands on between them.
/// </summary>
public sealed class ApplicationCoordinator : IDisposable
{
    /// <summary>
    /// Windows starts the programs listed under this per-user key at logon, and
    /// ApplyStartWithWindows writes or removes the value named below.
    /// </summary>
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string RunValueName = "Pelrelia";

    /// <summary>
    /// These four exist from construction. The fields after them are only assigned in Start, so
    /// every handler assumes Start has already run.
    /// </summary>
    private readonly ScreenshotService _screenshots = new();
    private readonly ImageResizeService _imageResize = new();
    private readonly ClipboardCaptureService _clipboard = new();
    private readonly DispatcherTimer _clearTimer = new();
    private Logger _logger = null!;
    private ConfigService _configService = null!;
    private SecureCredentialService _credentials = null!;
    private LicenseService _license = null!;
    private OpenAIClientService _openAi = null!;
    private AppState _appState = null!;
    private OverlayController _overlay = null!;
    private TrayIconService _tray = null!;
    private HotkeyHostWindow _hotkeyWindow = null!;
    private GlobalHotkeyService _hotkeys = null!;
    private AppConfig _config = null!;
    private SettingsWindow? _settingsWindow;
    /// <summary>
    /// Time of the latest answer, not of the latest timer restart, so RestartClearTimer can work
    /// out how much of the delay is left.
    /// </summary>
    private DateTime _lastResultUtc;

    /// <summary>
    /// Its only caller passes true for allowWhenLaunchedExternally, so the program starts whatever
    /// launched it: through the launcher, the shortcut or the Run entry.
    /// </summary>
    public void Start(bool allowWhenLaunchedExternally)
    {
        // The program lives in the tray with no window of its own, so only Exit ends it.
        Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // The logger comes first because LoadConfig logs through it when loading fails.
        _logger = new Logger();
        _configService = new ConfigService();
        _config = LoadConfig();
        _credentials = new SecureCredentialService();
        _license = new LicenseService(_credentials, _configService, _logger);
        _openAi = new OpenAIClientService();

        _appState = new AppState();
        // The saved opacity goes into AppState before the overlay that reads it is created.
        _appState.SetDisplayOverlayOpacity(_config.OverlayOpacity);
        _overlay = new OverlayController(_appState);

        _tray = new TrayIconService(_appState);
        _tray.CaptureRequested += OnCapture;
        _tray.ClipboardRequested += OnClipboard;
        _tray.ToggleOverlayRequested += OnToggleOverlay;
        _tray.SettingsRequested += OpenSettings;
        _tray.HtmlCopierSetupRequested += OnHtmlCopierSetup;
        // Given the OnExplicitShutdown mode set above, this tray item is the only path that ends
        // the process.
        _tray.ExitRequested += () => Application.Current.Shutdown();
        _tray.SetVisible(_config.ShowTrayIcon);

        _hotkeyWindow = new HotkeyHostWindow();
        // EnsureHandle creates the native window handle without showing the window, and the
        // hotkeys are registered against that handle.
        _hotkeys = new GlobalHotkeyService(new WindowInteropHelper(_hotkeyWindow).EnsureHandle());
        // The handler uses _tray, which is already assigned, so registration failures in
        // ApplyHotkeys just below can raise balloons.
        _hotkeys.RegistrationFailed += message => _tray.ShowBalloon("Pelrelia", message);
        ApplyHotkeys();

        _clearTimer.Tick += (_, _) => OnClear();

        // Before first-run setup finishes, neither the desktop shortcut nor the Run entry is
        // touched.
        if (_config.SetupCompleted)
        {
            DesktopShortcutService.ApplyDesktopShortcutPreference(_config.CreateDesktopShortcut, _logger);
            ApplyStartWithWindows();
        }

        // Not awaited: Start returns and logs its start message while the licence refresh is still
        // running.
        RefreshLicense();
        _logger.Info("Pelrelia started");
    }

    /// <summary>
    /// First run: the setup dialog, then Settings when the user asked for it there.
    /// </summary>
    public void ShowStartupUiIfNeeded()
    {
        if (_config.SetupCompleted)
        {
            return;
        }

        // ShowDialog blocks until the user closes setup, and only then is OpenSettingsAfterClose
        // read.
        var setup = new SetupWindow(_config, _credentials, _configService, _openAi, _logger);
        setup.ShowDialog();
        if (setup.OpenSettingsAfterClose)
        {
            OpenSettings();
        }
    }

    /// <summary>
    /// Any load failure is logged and a default AppConfig is used, so a damaged settings store
    /// never stops startup.
    /// </summary>
    private AppConfig LoadConfig()
    {
        try
        {
            return _configService.Load();
        }
        catch (Exception ex)
        {
            _logger.Error("Settings could not be loaded; using defaults", ex);
            return new AppConfig();
        }
    }

    private void ApplyHotkeys()
    {
        // The callbacks are positional and must keep the order ApplyBindings expects. Calling this
        // again after a settings save rebinds the keys from the current _config.
        _hotkeys.ApplyBindings(
            _config,
            OnCapture,
            OnToggleOverlay,
            OnClear,
            OpenSettings,
            () => OnHistoryMove(_appState.ShowPrevious()),
            () => OnHistoryMove(_appState.ShowNext()),
            () => OnOpacityChange(OverlayOpacitySettings.Step),
            () => OnOpacityChange(-OverlayOpacitySettings.Step),
            OnClipboard);
    }

    /// <summary>
    /// The licence and a stored API key gate both requests; without either, the tray says why and
    /// Settings opens.
    /// </summary>
    private bool TryGetApiKey(out string apiKey)
    {
        // On every false return apiKey is left empty.
        apiKey = string.Empty;
        // The licence is checked first, so an unlicensed user never has the stored key read.
        if (!_license.IsLicensed(_config))
        {
            _tray.ShowBalloon("Pelrelia", _license.GetStatusText(_config));
            OpenSettings();
            return false;
        }

        // A failed read is logged and then treated like a missing key, so the user sees the same
        // balloon and Settings opens.
        try
        {
            apiKey = _credentials.GetApiKey() ?? string.Empty;
        }
        catch (Exception ex)
        {
            _logger.Error("Stored API key could not be read", ex);
        }

        if (string.IsNullOrWhiteSpace(apiKey))
        {
            _tray.ShowBalloon("Pelrelia", "No OpenAI API key is stored. Add one in Settings.");
            OpenSettings();
            return false;
        }

        return true;
    }

    private async void OnCapture()
    {
        if (!TryGetApiKey(out var apiKey))
        {
            return;
        }

        try
        {
            // The overlay is hidden and the dot set before the screenshot is taken.
            _overlay.HideOverlayForCapture();
            _appState.SetWorkflow(AppWorkflowState.Capturing);
            _appState.SetIndicator(IndicatorDotStatus.CaptureJustMade);
            _overlay.Sync(_config);

            var capture = _screenshots.Capture(_config);
            // The PNG may be scaled to ImageMaxWidth before it is stored or sent.
            var png = _imageResize.ResizePngIfNeeded(capture.PngBytes, _config.ImageMaxWidth);
            if (_config.StoreDebugScreenshots)
            {
                // The local-time name includes milliseconds, so two captures in the same second
                // get different files.
                var path = Path.Combine(AppDataPaths.DebugScreenshotsDirectory, $"capture-{DateTime.Now:yyyyMMdd-HHmmss-fff}.png");
                File.WriteAllBytes(path, png);
            }

            // Exceptions from the OpenAI call also reach the catch below, so a failed request is
            // reported as "Screenshot failed" too.
            await AnalyzeAsync(() => _openAi.AnalyzeScreenshotAsync(apiKey, png, _config));
        }
        catch (Exception ex)
        {
            ReportFailure("Screenshot failed", ex);
        }
    }

    private async void OnClipboard()
    {
        if (!TryGetApiKey(out var apiKey))
        {
            return;
        }

        try
        {
            var clipboard = await _clipboard.ReadTextAsync(_config.ClipboardMaxCharacters);
            // An empty or unreadable clipboard only raises a balloon; AppState and the overlay
            // stay as they were and no error is recorded.
            if (!clipboard.Success || clipboard.Text is null)
            {
                _tray.ShowBalloon("Pelrelia", clipboard.ErrorMessage ?? string.Empty);
                return;
            }

            await AnalyzeAsync(() => _openAi.AnalyzeClipboardTextAsync(apiKey, clipboard.Text, _config));
        }
        catch (Exception ex)
        {
            ReportFailure("Clipboard request failed", ex);
        }
    }

    /// <summary>
    /// The answer waits behind the green dot until the overlay is toggled.
    /// </summary>
    private async Task AnalyzeAsync(Func<Task<AiResult>> request)
    {
        // Both requests pass through here, so they share the Processing display. If the request
        // throws, the caller's catch records the error.
        _appState.SetWorkflow(AppWorkflowState.Processing);
        _appState.SetIndicator(IndicatorDotStatus.Processing);
        _overlay.Sync(_config);

        var result = await request();
        // Per the AppState tests, AddResult appends the answer, makes it current, clears any
        // earlier error and sets the dot to Ready.
        _appState.AddResult(result);
        _overlay.Sync(_config);
        // The time is recorded after the answer is stored, and the clear delay counts from it.
        _lastResultUtc = DateTime.UtcNow;
        RestartClearTimer();
    }

    private void ReportFailure(string title, Exception ex)
    {
        _logger.Error(title, ex);
        // SetError leaves the history in place and sets the dot to Error.
        _appState.SetError(ex.Message);
        _overlay.Sync(_config);
        _tray.ShowBalloon(title, ex.Message);
    }

    private void OnToggleOverlay() => _overlay.ToggleOverlay(_config);

    private void OnClear()
    {
        // The timer is stopped first, so a clear made from the hotkey is not followed by a second
        // one from the timer.
        _clearTimer.Stop();
        _appState.Clear();
        _overlay.Sync(_config);
    }

    private void OnHistoryMove(bool moved)
    {
        // ShowPrevious and ShowNext return false at either end of the history, and then the
        // overlay is not redrawn.
        if (moved)
        {
            _overlay.RefreshVisibleOverlay(_config);
        }
    }

    private void OnOpacityChange(double delta)
    {
        // Each press moves opacity by one Step, held between 5% and 50%; from 0.1, repeated raises
        // stop at 50%.
        _config.OverlayOpacity = OverlayOpacitySettings.Clamp(_config.OverlayOpacity + delta);
        // If saving fails it is only logged, and the new opacity is still applied for this
        // session.
        SaveConfig();
        _appState.SetDisplayOverlayOpacity(_config.OverlayOpacity);
        _overlay.RefreshVisibleOverlay(_config);
    }

    /// <summary>
    /// One settings window at a time; a second request brings the open one to the front.
    /// </summary>
    private void OpenSettings()
    {
        // ShowDialog runs a nested message loop, so hotkeys and tray items can call this again
        // while the window is open; the field is the guard.
        if (_settingsWindow is not null)
        {
            _settingsWindow.Activate();
            return;
        }

        bool saved;
        try
        {
            _settingsWindow = new SettingsWindow(_config, _credentials, _configService, _openAi, _license, _logger);
            // ShowDialog returns a nullable bool, and only true counts as a save.
            saved = _settingsWindow.ShowDialog() == true;
        }
        catch (Exception ex)
        {
            _logger.Error("Settings window failed", ex);
            _tray.ShowBalloon("Settings", ex.Message);
            return;
        }
        finally
        {
            // Cleared in finally, even after an exception, so the next request builds a new
            // window.
            _settingsWindow = null;
        }

        if (saved)
        {
            ApplySettings();
        }
    }

    /// <summary>
    /// Re-applies every setting from _config that takes effect outside the settings window.
    /// </summary>
    private void ApplySettings()
    {
        ApplyHotkeys();
        _tray.SetVisible(_config.ShowTrayIcon);
        DesktopShortcutService.ApplyDesktopShortcutPreference(_config.CreateDesktopShortcut, _logger);
        ApplyStartWithWindows();
        RestartClearTimer();
        _appState.SetDisplayOverlayOpacity(_config.OverlayOpacity);
        _overlay.RefreshVisibleOverlay(_config);
    }

    private void OnHtmlCopierSetup()
    {
        try
        {
            HtmlCopierSetupService.OpenSetupPage(_logger);
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to open HTML Copier setup page", ex);
            _tray.ShowBalloon("HTML Copier", ex.Message);
        }
    }

    /// <summary>
    /// Counts from the last answer, so a settings change keeps the time already run.
    /// </summary>
    private void RestartClearTimer()
    {
        _clearTimer.Stop();
        // Null, zero and negative minutes all turn automatic clearing off, and an empty history
        // leaves nothing to clear.
        if (_config.ClearResultAfterMinutes is not > 0 || _appState.Snapshot().HistoryCount == 0)
        {
            return;
        }

        // With 10 minutes set and the last answer 4 minutes ago, the interval is 6 minutes. If the
        // setting is cut to 3, the remainder is negative, becomes zero and the timer clears at
        // once.
        var remaining = _lastResultUtc.AddMinutes(_config.ClearResultAfterMinutes.Value) - DateTime.UtcNow;
        _clearTimer.Interval = remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        _clearTimer.Start();
    }

    private void ApplyStartWithWindows()
    {
        try
        {
            using var run = Registry.CurrentUser.CreateSubKey(RunKeyPath);
            // Environment.ProcessPath can be null. Then, just as when the option is off, the entry
            // is removed.
            if (_config.StartWithWindows && Environment.ProcessPath is { } exe)
            {
                // The quotes keep a path containing spaces in one piece.
                run.SetValue(RunValueName, $"\"{exe}\"");
            }
            else
            {
                run.DeleteValue(RunValueName, throwOnMissingValue: false);
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Start with Windows update failed", ex);
        }
    }

    /// <summary>
    /// async void, so every exception is caught here; any that escaped would reach the dispatcher.
    /// </summary>
    private async void RefreshLicense()
    {
        try
        {
            await _license.TryRefreshStoredLicenseAsync(_config);
        }
        catch (Exception ex)
        {
            _logger.Error("Stored licence refresh failed", ex);
        }
    }

    private void SaveConfig()
    {
        try
        {
            _configService.Save(_config);
        }
        catch (Exception ex)
        {
            _logger.Error("Settings could not be saved", ex);
        }
    }

    /// <summary>
    /// Unregisters the hotkeys, removes the tray icon and closes the windows.
    /// </summary>
    public void Dispose()
    {
        // The null checks cover a Start that failed partway, which leaves later fields null.
        _clearTimer.Stop();
        _hotkeys?.Dispose();
        _tray?.Dispose();
        _overlay?.Dispose();
        _hotkeyWindow?.Close();
    }
}
