/*
 * Runs the first-run setup dialog. The user enters an API key, picks a preset or custom model and
 * sets two options. The key is stored only after a live connection test with it succeeds. Continue
 * validates the input, tests with a separate config built from the chosen model and the current
 * limits, then stores the key, saves Config and switches to a ready view. The Skip, Done and Open
 * Settings buttons each end in FinishSetup, which saves Config, applies the shortcut preference
 * and closes with DialogResult true. The caller then reads Config and OpenSettingsAfterClose.
 */
using System.Windows;
using System.Windows.Controls;
using Pelrelia.Core;
using Pelrelia.Models;
using Pelrelia.OpenAI;

namespace Pelrelia.Windows;

public partial class SetupWindow : Window
{
    private readonly SecureCredentialService _credentials;
    private readonly ConfigService _configService;
    private readonly OpenAIClientService _openAi;
    private readonly Logger _logger;

    /// <summary>
    /// The handlers below edit this instance in place and save it through ConfigService, so the
    /// caller sees the changes on the object it passed in.
    /// </summary>
    public AppConfig Config { get; private set; }
    public bool OpenSettingsAfterClose { get; private set; }

    public SetupWindow(
        AppConfig config,
        SecureCredentialService credentials,
        ConfigService configService,
        OpenAIClientService openAi,
        Logger logger)
    {
        InitializeComponent();
        Pelrelia.Theme.Helpers.ThemeWindowHelper.ApplyChrome(this);
        Config = config;
        _credentials = credentials;
        _configService = configService;
        _openAi = openAi;
        _logger = logger;

        ModelCombo.ItemsSource = OpenAIModelOptions.Presets;
        // Runs after ItemsSource is set so that a preset object from that list can be selected.
        InitializeModelSelection(config.ModelName);

        DebugScreenshotsBox.IsChecked = config.StoreDebugScreenshots;
        DesktopShortcutBox.IsChecked = config.CreateDesktopShortcut;
    }

    private void InitializeModelSelection(string modelName)
    {
        // A preset ID selects its matching entry, compared ignoring case. Any other ID selects the
        // last preset and puts the ID into the custom text box.
        if (OpenAIModelOptions.IsPresetModel(modelName))
        {
            var preset = OpenAIModelOptions.Presets.FirstOrDefault(p =>
                string.Equals(p.Id, modelName, StringComparison.OrdinalIgnoreCase));
            // If IsPresetModel accepts the ID but no entry matches here, the combo is left with no
            // selection.
            if (preset is not null)
            {
                ModelCombo.SelectedItem = preset;
            }
        }
        else
        {
            ModelCombo.SelectedItem = OpenAIModelOptions.Presets.Last();
            CustomModelBox.Text = modelName;
        }

        UpdateCustomModelVisibility();
    }

    private void OnModelComboChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateCustomModelVisibility();
    }

    private void UpdateCustomModelVisibility()
    {
        var isCustom = ModelCombo.SelectedItem is OpenAIModelOption { Id: OpenAIModelOptions.CustomSentinel };
        CustomModelPanel.Visibility = isCustom ? Visibility.Visible : Visibility.Collapsed;
    }

    private string GetModelNameFromUi()
    {
        // With nothing selected, the model name already in Config is returned unchanged.
        if (ModelCombo.SelectedItem is not OpenAIModelOption option)
        {
            return Config.ModelName;
        }

        // For the custom entry the trimmed text is used. An empty box therefore gives an empty
        // name, which OnContinue rejects and ApplyModelAndDebugSettings ignores.
        return option.Id == OpenAIModelOptions.CustomSentinel
            ? CustomModelBox.Text.Trim()
            : option.Id;
    }

    private async void OnContinue(object sender, RoutedEventArgs e)
    {
        // The key is trimmed before both the test and storage, so surrounding whitespace from a
        // paste is never saved.
        var apiKey = ApiKeyBox.Password.Trim();
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            MessageBox.Show(this,
                "Enter your OpenAI API key, or choose Skip for now to configure it later in Settings.",
                "Setup",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        var model = GetModelNameFromUi();
        if (string.IsNullOrWhiteSpace(model))
        {
            MessageBox.Show(this, "Select a model or enter a custom model ID.", "Setup",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Every input is disabled during the async test, so the key and model cannot change while
        // it runs and Continue cannot be pressed twice.
        SetSetupBusy(busy: true, statusMessage: "Testing API connection…");
        try
        {
            // A separate config lets the chosen model be tried without changing Config before the
            // key is known to work.
            await _openAi.TestConnectionAsync(apiKey, BuildConfigForTest(model));
        }
        catch (Exception ex)
        {
            // On failure nothing is stored. SetSetupBusy(false) hides the status line, so the
            // error message must be set after it.
            _logger.Error("Setup API test failed", ex);
            SetSetupBusy(busy: false);
            SetApiTestStatus(ex.Message, isError: true);
            return;
        }

        // Reached only after a successful test. Config itself is saved by ShowReadyState.
        _credentials.SetApiKey(apiKey);
        ApplyModelAndDebugSettings();
        Config.SkippedOpenAiKeySetup = false;
        ShowReadyState();
    }

    private void OnSkip(object sender, RoutedEventArgs e)
    {
        Config.SkippedOpenAiKeySetup = true;
        FinishSetup(openSettingsAfterClose: false);
    }

    private void OnDoneAfterSetup(object sender, RoutedEventArgs e)
    {
        FinishSetup(openSettingsAfterClose: false);
    }

    private void OnOpenSettingsAfterSetup(object sender, RoutedEventArgs e)
    {
        FinishSetup(openSettingsAfterClose: true);
    }

    private void ApplyModelAndDebugSettings()
    {
        var model = GetModelNameFromUi();
        if (!string.IsNullOrWhiteSpace(model))
        {
            Config.ModelName = model;
        }

        Config.StoreDebugScreenshots = DebugScreenshotsBox.IsChecked == true;
        // `!= false` treats an indeterminate (null) checkbox as checked, while the debug option
        // above needs an explicit true.
        Config.CreateDesktopShortcut = DesktopShortcutBox.IsChecked != false;
    }

    private void ShowReadyState()
    {
        // Saving here marks setup as completed even if the window is then closed without pressing
        // Done.
        Config.SetupCompleted = true;
        _configService.Save(Config);
        ApplyDesktopShortcutIfRequested();

        ApiTestStatusText.Visibility = Visibility.Collapsed;
        SetupFormPanel.Visibility = Visibility.Collapsed;
        SetupReadyPanel.Visibility = Visibility.Visible;

        FooterSetupPanel.Visibility = Visibility.Collapsed;
        FooterReadyPanel.Visibility = Visibility.Visible;

        // Moves the Enter key from Continue to Done, the default button in the ready footer.
        ContinueButton.IsDefault = false;
        DoneButton.IsDefault = true;
        SetSetupBusy(busy: false);
    }

    private void FinishSetup(bool openSettingsAfterClose)
    {
        // Re-reads the UI before saving, so Skip still records the chosen model and options even
        // though no key is stored.
        ApplyModelAndDebugSettings();
        Config.SetupCompleted = true;
        _configService.Save(Config);
        ApplyDesktopShortcutIfRequested();
        OpenSettingsAfterClose = openSettingsAfterClose;
        DialogResult = true;
        Close();
    }

    private void ApplyDesktopShortcutIfRequested()
    {
        DesktopShortcutService.ApplyDesktopShortcutPreference(Config.CreateDesktopShortcut, _logger);
    }

    private void SetSetupBusy(bool busy, string? statusMessage = null)
    {
        // All inputs are disabled, not just the buttons, so the form cannot drift from the values
        // being tested.
        SkipButton.IsEnabled = !busy;
        ContinueButton.IsEnabled = !busy;
        ApiKeyBox.IsEnabled = !busy;
        ModelCombo.IsEnabled = !busy;
        CustomModelBox.IsEnabled = !busy;
        DebugScreenshotsBox.IsEnabled = !busy;
        DesktopShortcutBox.IsEnabled = !busy;

        // With no message the status line is hidden, which also clears any earlier error text.
        if (string.IsNullOrWhiteSpace(statusMessage))
        {
            ApiTestStatusText.Visibility = Visibility.Collapsed;
            return;
        }

        ApiTestStatusText.Text = statusMessage;
        // Progress text uses the neutral brush. SetApiTestStatus switches to the error brush for
        // failures.
        ApiTestStatusText.Foreground = (System.Windows.Media.Brush)FindResource("PelreliaOnSurfaceVariant");
        ApiTestStatusText.Visibility = Visibility.Visible;
    }

    private void SetApiTestStatus(string message, bool isError)
    {
        ApiTestStatusText.Text = message;
        ApiTestStatusText.Foreground = isError
            ? (System.Windows.Media.Brush)FindResource("PelreliaError")
            : (System.Windows.Media.Brush)FindResource("PelreliaOnSurfaceVariant");
        ApiTestStatusText.Visibility = Visibility.Visible;
    }

    private AppConfig BuildConfigForTest(string model)
        => new()
        {
            ModelName = model,
            PromptTemplate = Config.PromptTemplate,
            MaxOutputTokens = Config.MaxOutputTokens,
            ApiTimeoutSeconds = Config.ApiTimeoutSeconds,
            ImageMaxWidth = Config.ImageMaxWidth
        };
}
