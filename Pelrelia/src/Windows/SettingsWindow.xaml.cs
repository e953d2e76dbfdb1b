/*
 * Backs a modal settings dialog that copies an AppConfig into its controls, lets the user edit
 * them, and writes them back to that same Config object when saved. On Save, the model name is
 * checked first. If an API key is known, a live OpenAI test must pass before anything is written.
 * The UI values are then copied onto Config, persisted through ConfigService, and the dialog
 * closes with DialogResult true. The license buttons and the capture-area and text-area editors
 * change Config directly, as soon as the user acts, without waiting for Save.
 */
using System.Windows;
using Pelrelia.Core;
using Pelrelia.Licensing;
using Pelrelia.Models;
using Pelrelia.Browser;
using Pelrelia.OpenAI;
using Pelrelia.Theme.Helpers;

namespace Pelrelia.Windows;

public partial class SettingsWindow : Window
{
    private readonly SecureCredentialService _credentials;
    private readonly ConfigService _configService;
    private readonly OpenAIClientService _openAi;
    private readonly LicenseService _license;
    private readonly Logger _logger;
    /// <summary>
    /// Blocks a second Save while one is awaiting the API test. This flag is needed because the
    /// Save button itself is never left disabled.
    /// </summary>
    private bool _saveInProgress;

    /// <summary>
    /// This is the caller's object, not a copy, so every change made here is visible to the caller
    /// even if the dialog is cancelled.
    /// </summary>
    public AppConfig Config { get; private set; }

    public SettingsWindow(
        AppConfig config,
        SecureCredentialService credentials,
        ConfigService configService,
        OpenAIClientService openAi,
        LicenseService license,
        Logger logger)
    {
        Config = config;
        _credentials = credentials;
        _configService = configService;
        _openAi = openAi;
        _license = license;
        _logger = logger;

        // Any failure while building the UI is rethrown as InvalidOperationException, with the
        // original exception as the inner exception.
        try
        {
            InitializeComponent();
            ThemeWindowHelper.ApplyChrome(this);
            BindConfigToUi();
            // Whenever something disables Save or Cancel, these handlers enable it again at once,
            // so both buttons stay clickable throughout.
            SaveButton.IsEnabledChanged += (_, _) =>
            {
                if (!SaveButton.IsEnabled)
                    SaveButton.IsEnabled = true;
            };
            CancelButton.IsEnabledChanged += (_, _) =>
            {
                if (!CancelButton.IsEnabled)
                    CancelButton.IsEnabled = true;
            };
            Loaded += OnSettingsLoaded;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Settings window failed to load: " + ex.Message, ex);
        }
    }

    private void OnSettingsLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribes so the handler runs only on the first Loaded event. The colour picker is
        // set here, after load, and falls back to white when the stored colour is blank.
        Loaded -= OnSettingsLoaded;
        SaveButton.IsEnabled = true;
        CancelButton.IsEnabled = true;
        OverlayColorPicker.SelectedHex = string.IsNullOrWhiteSpace(Config.OverlayTextColor)
            ? "#FFFFFF"
            : Config.OverlayTextColor;
    }

    /// <summary>
    /// Fills every control from Config and the credential store; it runs in the constructor, before
    /// the window is loaded.
    /// </summary>
    private void BindConfigToUi()
    {
        ModelCombo.ItemsSource = OpenAIModelOptions.Presets;
        InitializeModelSelection(Config.ModelName);
        ImageMaxWidthBox.Text = Config.ImageMaxWidth.ToString();
        // The "0.##" format drops trailing zeros: 0.8 shows as "0.8" and 14.0 shows as "14".
        OverlayOpacityBox.Text = Config.OverlayOpacity.ToString("0.##");
        OverlayFontSizeBox.Text = Config.OverlayFontSize.ToString("0.##");
        UseCustomTextRegionBox.IsChecked = Config.UseCustomTextRegion;
        UpdateTextRegionSummary(Config);
        // The combo indices 0 to 3 must match the order of the XAML items and the reverse mapping
        // in ApplySettingsFromUi. Any unmapped anchor falls back to index 0.
        OverlayPositionBox.SelectedIndex = Config.OverlayPosition switch
        {
            OverlayAnchor.CenterLeft => 1,
            OverlayAnchor.TopRight => 2,
            OverlayAnchor.Center => 3,
            _ => 0
        };

        DebugScreenshotsBox.IsChecked = Config.StoreDebugScreenshots;
        UpdateScreenshotsFolderHint();
        ShowTrayIconBox.IsChecked = Config.ShowTrayIcon;
        DesktopShortcutBox.IsChecked = Config.CreateDesktopShortcut;

        CaptureScopeBox.SelectedIndex = Config.CaptureScope switch
        {
            CaptureScope.ActiveMonitor => 1,
            CaptureScope.CustomRegion => 2,
            _ => 0
        };
        UpdateCaptureRegionSummary(Config);

        // Secrets are loaded into the password boxes only when a stored key exists. A null result
        // from the store becomes an empty string.
        if (_credentials.HasApiKey())
            ApiKeyBox.Password = _credentials.GetApiKey() ?? string.Empty;

        RequireLicenseBox.IsChecked = Config.RequireLicense;
        if (_credentials.HasLicenseKey())
            LicenseKeyBox.Password = _credentials.GetLicenseKey() ?? string.Empty;
        UpdateLicenseStatusText();

        ApiStatusText.Text = "Optional: use Test connection to check your key before saving.";
    }

    /// <summary>
    /// A preset name is matched case-insensitively to its entry. Any other name selects the last
    /// preset entry and copies the name into the custom box.
    /// </summary>
    private void InitializeModelSelection(string modelName)
    {
        if (OpenAIModelOptions.IsPresetModel(modelName))
        {
            var preset = OpenAIModelOptions.Presets.FirstOrDefault(p =>
                string.Equals(p.Id, modelName, StringComparison.OrdinalIgnoreCase));
            if (preset != null)
                ModelCombo.SelectedItem = preset;
        }
        else
        {
            ModelCombo.SelectedItem = OpenAIModelOptions.Presets.Last();
            CustomModelBox.Text = modelName;
        }

        UpdateCustomModelVisibility();
    }

    private void OnModelComboChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        UpdateCustomModelVisibility();
    }

    private void UpdateCustomModelVisibility()
    {
        // The custom model panel is shown only when the selected option's Id equals
        // CustomSentinel.
        var isCustom = ModelCombo.SelectedItem is OpenAIModelOption option && option.Id == OpenAIModelOptions.CustomSentinel;
        CustomModelPanel.Visibility = isCustom ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void OnTestApi(object sender, RoutedEventArgs e)
    {
        await RunApiTestAsync(showSuccessInStatus: true);
    }

    /// <summary>
    /// The order matters: the connection test runs before ApplySettingsFromUi, so a failed test
    /// returns with Config untouched and the dialog still open. The finally block resets the button
    /// text even on that early return.
    /// </summary>
    private async void OnSave(object sender, RoutedEventArgs e)
    {
        if (_saveInProgress) return;

        var model = GetModelNameFromUi();
        if (string.IsNullOrWhiteSpace(model))
        {
            MessageBox.Show(this, "Select a model or enter a custom model ID.", "Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        SetSavingUi(saving: true);
        try
        {
            // When the key box is blank and no key is stored, the test is skipped and the settings
            // are saved without one.
            var apiKey = ResolveApiKeyForTest();
            if (!string.IsNullOrWhiteSpace(apiKey))
            {
                var ok = await RunApiTestAsync(showSuccessInStatus: true);
                if (!ok) return;
            }

            ApplySettingsFromUi(model);
            _configService.Save(Config);
            DialogResult = true;
            Close();
        }
        finally
        {
            SetSavingUi(saving: false);
        }
    }

    /// <summary>
    /// A blank key box leaves the stored key in place. SkippedOpenAiKeySetup becomes true only when
    /// there is neither a typed key nor a stored key.
    /// </summary>
    private void ApplySettingsFromUi(string model)
    {
        var apiKeyFromUi = GetApiKeyFromUi();
        if (!string.IsNullOrWhiteSpace(apiKeyFromUi))
        {
            _credentials.SetApiKey(apiKeyFromUi);
            Config.SkippedOpenAiKeySetup = false;
        }
        else if (!_credentials.HasApiKey())
        {
            Config.SkippedOpenAiKeySetup = true;
        }

        Config.ModelName = model;
        // A value that does not parse keeps the previous setting. Only the opacity is clamped, to
        // the OverlayOpacitySettings range.
        Config.ImageMaxWidth = int.TryParse(ImageMaxWidthBox.Text, out var w) ? w : Config.ImageMaxWidth;
        Config.OverlayOpacity = double.TryParse(OverlayOpacityBox.Text, out var o)
            ? Math.Clamp(o, OverlayOpacitySettings.Min, OverlayOpacitySettings.Max)
            : Config.OverlayOpacity;
        Config.OverlayFontSize = double.TryParse(OverlayFontSizeBox.Text, out var f) ? f : Config.OverlayFontSize;
        Config.OverlayTextColor = OverlayColorPicker.SelectedHex;
        Config.UseCustomTextRegion = UseCustomTextRegionBox.IsChecked == true;
        Config.OverlayPosition = OverlayPositionBox.SelectedIndex switch
        {
            1 => OverlayAnchor.CenterLeft,
            2 => OverlayAnchor.TopRight,
            3 => OverlayAnchor.Center,
            _ => OverlayAnchor.TopLeft
        };

        Config.StoreDebugScreenshots = DebugScreenshotsBox.IsChecked == true;
        // "!= false" counts an indeterminate (null) checkbox as on. The "== true" checks above
        // count null as off.
        Config.ShowTrayIcon = ShowTrayIconBox.IsChecked != false;
        Config.CreateDesktopShortcut = DesktopShortcutBox.IsChecked != false;
        Config.CaptureScope = CaptureScopeBox.SelectedIndex switch
        {
            1 => CaptureScope.ActiveMonitor,
            2 => CaptureScope.CustomRegion,
            _ => CaptureScope.FullDesktop
        };
        Config.RequireLicense = RequireLicenseBox.IsChecked == true;
        // Marks the config as written by this schema and marks setup as finished, whatever else
        // changed.
        Config.SettingsSchemaVersion = 2;
        Config.SetupCompleted = true;
    }

    private async void OnValidateLicense(object sender, RoutedEventArgs e)
    {
        ValidateLicenseButton.IsEnabled = false;
        LicenseStatusText.Text = "Contacting license server…";
        try
        {
            // Validation uses the key as typed in the box. Only on success does
            // ApplyValidationSuccess store it into Config; on failure the server's message is
            // shown in the error colour.
            var result = await _license.ValidateOnlineAsync(Config, LicenseKeyBox.Password);
            if (result.Success)
            {
                _license.ApplyValidationSuccess(Config, LicenseKeyBox.Password, result);
                UpdateLicenseStatusText();
            }
            else
            {
                LicenseStatusText.Text = result.Message;
                LicenseStatusText.Foreground = PelreliaColors.ErrorBrush;
            }
        }
        finally
        {
            // Re-enables the button on both outcomes.
            ValidateLicenseButton.IsEnabled = true;
        }
    }

    private void OnClearLicense(object sender, RoutedEventArgs e)
    {
        // Clears the license from Config right away, not at Save, then empties the box and
        // refreshes the status text.
        _license.ClearLicense(Config);
        LicenseKeyBox.Password = string.Empty;
        UpdateLicenseStatusText();
    }

    private void UpdateLicenseStatusText()
    {
        LicenseStatusText.Text = _license.GetStatusText(Config);
        // The status shows in the success colour only when IsLicensed returns true.
        LicenseStatusText.Foreground = _license.IsLicensed(Config)
            ? PelreliaColors.SuccessBrush
            : PelreliaColors.OnSurfaceVariantBrush;
    }

    /// <summary>
    /// Returns true only when a key and a model were both present and TestConnectionAsync completed
    /// without throwing. Any exception becomes a red status message plus a log entry.
    /// </summary>
    private async Task<bool> RunApiTestAsync(bool showSuccessInStatus)
    {
        var apiKey = ResolveApiKeyForTest();
        var model = GetModelNameFromUi();

        if (string.IsNullOrWhiteSpace(apiKey))
        {
            SetApiStatus("Enter an API key to test the connection.", isError: true);
            return false;
        }

        if (string.IsNullOrWhiteSpace(model))
        {
            SetApiStatus("Select a model or enter a custom model ID.", isError: true);
            return false;
        }

        TestApiButton.IsEnabled = false;
        ApiStatusText.Text = "Testing connection…";
        ApiStatusText.Foreground = PelreliaColors.OnSurfaceVariantBrush;

        try
        {
            // The test runs with a throwaway config, so the model not yet saved is tried without
            // changing Config.
            await _openAi.TestConnectionAsync(apiKey, BuildConfigForTest(model));
            if (showSuccessInStatus)
                SetApiStatus($"Connection succeeded with model “{model}”.", isError: false);
            return true;
        }
        catch (Exception ex)
        {
            SetApiStatus(ex.Message, isError: true);
            _logger.Error("API test failed", ex);
            return false;
        }
        finally
        {
            TestApiButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// A key typed in the box takes priority. If the box is blank, the stored key is used, or an
    /// empty string when there is none.
    /// </summary>
    private string ResolveApiKeyForTest()
    {
        var fromUi = GetApiKeyFromUi();
        if (!string.IsNullOrWhiteSpace(fromUi))
            return fromUi;

        return _credentials.GetApiKey() ?? string.Empty;
    }

    /// <summary>
    /// Only the Test button is disabled while saving. Save and Cancel are forced on, and double
    /// clicks are stopped by _saveInProgress.
    /// </summary>
    private void SetSavingUi(bool saving)
    {
        _saveInProgress = saving;
        SaveButton.Content = saving ? "Saving…" : "Save";
        SaveButton.IsEnabled = true;
        CancelButton.IsEnabled = true;
        TestApiButton.IsEnabled = !saving;
    }

    /// <summary>
    /// Only the model, prompt, token limit, timeout and image width are copied into the test
    /// config; every other field keeps its AppConfig default.
    /// </summary>
    private AppConfig BuildConfigForTest(string model) => new()
    {
        ModelName = model,
        PromptTemplate = Config.PromptTemplate,
        MaxOutputTokens = Config.MaxOutputTokens,
        ApiTimeoutSeconds = Config.ApiTimeoutSeconds,
        ImageMaxWidth = Config.ImageMaxWidth
    };

    /// <summary>
    /// With nothing selected, the saved model name is returned. The custom sentinel returns the
    /// trimmed custom text, which can be empty and is then rejected by the callers.
    /// </summary>
    private string GetModelNameFromUi()
    {
        if (ModelCombo.SelectedItem is not OpenAIModelOption option)
            return Config.ModelName;

        return option.Id == OpenAIModelOptions.CustomSentinel ? CustomModelBox.Text.Trim() : option.Id;
    }

    private string GetApiKeyFromUi() => ApiKeyBox.Password.Trim();

    private void SetApiStatus(string message, bool isError)
    {
        ApiStatusText.Text = message;
        ApiStatusText.Foreground = isError ? PelreliaColors.ErrorBrush : PelreliaColors.SuccessBrush;
    }

    private void OnTextRegionOptionChanged(object sender, RoutedEventArgs e)
    {
        UpdateTextRegionSummary(Config);
    }

    /// <summary>
    /// When the box is checked, the stored region is shown with whole numbers, for example "Text
    /// box: 480×360 px at (100, 50).".
    /// </summary>
    private void UpdateTextRegionSummary(AppConfig config)
    {
        if (UseCustomTextRegionBox.IsChecked != true)
        {
            TextRegionSummary.Text = "Using preset corner below. Click the button above to switch to a custom text box.";
            return;
        }

        TextRegionSummary.Text =
            $"Text box: {config.TextRegionWidth:0}×{config.TextRegionHeight:0} px at ({config.TextRegionLeft:0}, {config.TextRegionTop:0}).";
    }

    private void OnCaptureScopeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // During BindConfigToUi the window is not yet loaded, so this skips the event there;
        // BindConfigToUi calls UpdateCaptureRegionSummary itself.
        if (!IsLoaded) return;
        UpdateCaptureRegionSummary(Config);
    }

    private void UpdateCaptureRegionSummary(AppConfig config)
    {
        // Index 2 is the custom region. ScreenBoundsHelper.EnsureCaptureRegionDefaults runs on the
        // config before the region fields are read.
        if (CaptureScopeBox.SelectedIndex == 2)
        {
            ScreenBoundsHelper.EnsureCaptureRegionDefaults(config);
            var summary =
                $"Custom capture: {config.CaptureRegionWidth:0}×{config.CaptureRegionHeight:0} px at ({config.CaptureRegionLeft:0}, {config.CaptureRegionTop:0}).";
            var work = SystemParameters.WorkArea;
            // Adds a warning when either side is under 75% of the work area. For a 1920×1040 work
            // area the limits are 1440×780, so a 1600×700 region triggers it because 700 < 780.
            if (config.CaptureRegionWidth < work.Width * 0.75 || config.CaptureRegionHeight < work.Height * 0.75)
                summary += " Small region — only content inside this box is sent. Switch to Full desktop above for whole-screen captures.";
            CaptureRegionSummary.Text = summary;
        }
        else
        {
            CaptureRegionSummary.Text = CaptureScopeBox.SelectedIndex == 1
                ? "Preset: active monitor. Use the button above to draw a custom area instead."
                : "Preset: full desktop (entire screen). Use the button above to draw a custom area instead.";
        }
    }

    /// <summary>
    /// Counts the files named capture-*.png in the debug folder. If the folder is missing or cannot
    /// be listed, the count stays 0.
    /// </summary>
    private void UpdateScreenshotsFolderHint()
    {
        var folder = AppDataPaths.DebugScreenshotsDirectory;
        var count = 0;
        try
        {
            if (System.IO.Directory.Exists(folder))
                count = System.IO.Directory.EnumerateFiles(folder, "capture-*.png").Count();
        }
        catch
        {
        }

        ScreenshotsFolderHint.Text = Config.StoreDebugScreenshots
            ? $"{folder} — {count} saved capture(s). Open the folder to see exactly what was sent to the AI."
            : $"Enable the checkbox above to save captures to {folder}. History (Ctrl+Alt+←/→) stores AI answers only, not images.";
    }

    private void OnOpenScreenshotsFolder(object sender, RoutedEventArgs e)
    {
        var folder = AppDataPaths.DebugScreenshotsDirectory;
        // Creates the folder first so the shell always has a folder to open. The hint is refreshed
        // afterwards to show the current file count.
        System.IO.Directory.CreateDirectory(folder);
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = folder,
            UseShellExecute = true
        });
        UpdateScreenshotsFolderHint();
    }

    /// <summary>
    /// Saving in the editor writes the region to Config and switches the scope to custom right
    /// away. Setting the combo index raises OnCaptureScopeChanged, and the summary is refreshed
    /// again explicitly afterwards.
    /// </summary>
    private void OnEditCaptureRegion(object sender, RoutedEventArgs e)
    {
        ScreenBoundsHelper.EnsureCaptureRegionDefaults(Config);

        var editor = new ScreenRegionEditorWindow(
            title: "Set screenshot area",
            instruction: "Drag the center to move. Drag any edge or corner to resize. Ctrl+Alt+S captures only this area.",
            regionHint: "Screenshot area",
            saveButtonText: "Save area",
            screenLeft: Config.CaptureRegionLeft,
            screenTop: Config.CaptureRegionTop,
            width: Config.CaptureRegionWidth,
            height: Config.CaptureRegionHeight)
        {
            Owner = this
        };

        if (editor.ShowDialog() == true)
        {
            Config.CaptureScope = CaptureScope.CustomRegion;
            CaptureScopeBox.SelectedIndex = 2;
            Config.CaptureRegionLeft = editor.ResultLeft;
            Config.CaptureRegionTop = editor.ResultTop;
            Config.CaptureRegionWidth = editor.ResultWidth;
            Config.CaptureRegionHeight = editor.ResultHeight;
            UpdateCaptureRegionSummary(Config);
        }
    }

    private void OnInstallHtmlCopier(object sender, RoutedEventArgs e)
    {
        try
        {
            // Any exception from opening the setup page is logged and shown in a warning box
            // instead of propagating.
            HtmlCopierSetupService.OpenSetupPage(_logger);
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to open HTML Copier setup page", ex);
            MessageBox.Show(this, ex.Message, "HTML Copier", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void OnEditTextRegion(object sender, RoutedEventArgs e)
    {
        // A stored width or height that is zero or less is replaced with 480 or 360 px when the
        // editor opens.
        var editor = new ScreenRegionEditorWindow(
            title: "Position text region",
            instruction: "Drag the center to move. Drag any edge or corner to resize.",
            regionHint: "Answer text appears here",
            saveButtonText: "Save region",
            screenLeft: Config.TextRegionLeft,
            screenTop: Config.TextRegionTop,
            width: Config.TextRegionWidth > 0 ? Config.TextRegionWidth : 480,
            height: Config.TextRegionHeight > 0 ? Config.TextRegionHeight : 360)
        {
            Owner = this
        };

        if (editor.ShowDialog() == true)
        {
            // Ticking the checkbox keeps the UI in step with Config.UseCustomTextRegion. The
            // summary is then rebuilt from the new region values.
            Config.UseCustomTextRegion = true;
            Config.TextRegionLeft = editor.ResultLeft;
            Config.TextRegionTop = editor.ResultTop;
            Config.TextRegionWidth = editor.ResultWidth;
            Config.TextRegionHeight = editor.ResultHeight;
            UseCustomTextRegionBox.IsChecked = true;
            UpdateTextRegionSummary(Config);
        }
    }
}
