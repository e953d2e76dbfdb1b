/*
 * Loads the application settings from a JSON file under AppDataPaths.RootDirectory, upgrades older
 * saved values in place, and writes the file back only when a migration changed something. Load
 * deserializes once and then runs four migration steps in a fixed order. Each step reports whether
 * it modified the config, and any true result triggers a single Save at the end. Save serializes
 * the whole object with the same options, so property names stay consistent across reads and
 * writes.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using App.Strings;
using Pelrelia.Models;

namespace Pelrelia.Core;

public sealed class ConfigService
{
    /// <summary>
    /// Shared by Load and Save so the names written match the names read; camel case is also why
    /// the capture-scope step looks up the raw property as captureScope.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private readonly string _configPath;

    public ConfigService()
    {
        _configPath = Path.Combine(AppDataPaths.RootDirectory, StringTable.Text110());
    }

    public AppConfig Load()
    {
        if (!File.Exists(_configPath))
        {
            // A missing file yields defaults without creating the file; it is first written when
            // Save is called.
            return new AppConfig();
        }

        var json = File.ReadAllText(_configPath);
        // Malformed JSON makes Deserialize throw out of Load; a document that is the literal null
        // falls back to defaults.
        var config = JsonSerializer.Deserialize<AppConfig>(json, Options) ?? new AppConfig();
        var saveNeeded = false;

        if (ApplyPromptMigrations(config))
        {
            saveNeeded = true;
        }

        // Also receives the raw json, because it needs the stored integer rather than the already
        // deserialized enum.
        if (ApplyCaptureScopeMigrations(json, config))
        {
            saveNeeded = true;
        }

        if (ApplyOverlayUiDefaults(config))
        {
            saveNeeded = true;
        }

        if (ApplyFullScreenMigrations(config))
        {
            saveNeeded = true;
        }

        if (saveNeeded)
        {
            Save(config);
        }

        return config;
    }

    public void Save(AppConfig config)
    {
        var json = JsonSerializer.Serialize(config, Options);
        File.WriteAllText(_configPath, json);
    }

    private static bool ApplyPromptMigrations(AppConfig config)
    {
        if (config.PromptVersion >= 4)
        {
            return false;
        }

        var current = config.PromptTemplate?.Trim() ?? string.Empty;

        // The steps cascade: a version 1 file with a blank template gets Text112, the next step
        // replaces that with Text113, and the last step replaces that with Text25. A template that
        // matches none of the checks is kept.
        if (config.PromptVersion < 2)
        {
            if (string.IsNullOrWhiteSpace(current)
                || current == "Don't forget to add Details:- if there are key points."
                || DefaultPrompts.IsLegacyPrompt(current))
            {
                config.PromptTemplate = StringTable.Text112();
            }
        }

        if (config.PromptVersion < 3)
        {
            if (string.Equals(config.PromptTemplate?.Trim(), StringTable.Text112(), StringComparison.Ordinal))
            {
                config.PromptTemplate = StringTable.Text113();
            }
        }

        if (config.PromptVersion < 4)
        {
            if (string.Equals(config.PromptTemplate?.Trim(), StringTable.Text113(), StringComparison.Ordinal))
            {
                config.PromptTemplate = StringTable.Text25();
            }
        }

        // Reached for any version below 4, so the version is bumped and true is returned even when
        // no template changed, which still forces a save.
        config.PromptVersion = 4;
        return true;
    }

    private static bool ApplyCaptureScopeMigrations(string json, AppConfig config)
    {
        if (config.SettingsSchemaVersion >= 2)
        {
            return false;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // A missing property or a non-integer value leaves SettingsSchemaVersion below 2, so
            // the same check runs again on the next load.
            if (!root.TryGetProperty("captureScope", out var scopeElement) || !scopeElement.TryGetInt32(out var scopeValue))
            {
                return false;
            }

            // Maps by the stored number, and any unrecognised value, for example 7, becomes
            // FullDesktop.
            config.CaptureScope = scopeValue switch
            {
                0 => CaptureScope.ActiveMonitor,
                1 => CaptureScope.FullDesktop,
                2 => CaptureScope.CustomRegion,
                _ => CaptureScope.FullDesktop
            };

            config.SettingsSchemaVersion = 2;
            ScreenBoundsHelper.EnsureCaptureRegionDefaults(config);
            return true;
        }
        catch
        {
            // Any parse failure is swallowed and counts as no change.
            return false;
        }
    }

    private static bool ApplyFullScreenMigrations(AppConfig config)
    {
        if (!ScreenBoundsHelper.LooksLikeAccidentalSmallDefault(config))
        {
            return false;
        }

        ScreenBoundsHelper.ApplyFullScreenCaptureDefault(config);
        return true;
    }

    private static bool ApplyOverlayUiDefaults(AppConfig config)
    {
        var changed = false;
        if (string.IsNullOrWhiteSpace(config.OverlayTextColor))
        {
            config.OverlayTextColor = StringTable.Text26();
            changed = true;
        }

        // Non-positive sizes are replaced, so a width of 0 or -5 becomes 480.
        if (config.TextRegionWidth <= 0)
        {
            config.TextRegionWidth = 480d;
            changed = true;
        }

        if (config.TextRegionHeight <= 0)
        {
            config.TextRegionHeight = 360d;
            changed = true;
        }

        if (config.CaptureScope == CaptureScope.CustomRegion)
        {
            // Capture-region sizes are repaired only for the custom-region scope.
            if (config.CaptureRegionWidth <= 0 || config.CaptureRegionHeight <= 0)
            {
                ScreenBoundsHelper.EnsureCaptureRegionDefaults(config);
                changed = true;
            }
        }

        return changed;
    }
}
