namespace Pelrelia.Models;

public sealed class AppConfig
{
    public bool SetupCompleted { get; set; }

    public bool SkippedOpenAiKeySetup { get; set; }
    public string ModelName { get; set; } = "gpt-5-mini";

    public string PromptTemplate { get; set; } = DefaultPrompts.ClipboardAnalysis;

    public int PromptVersion { get; set; } = DefaultPrompts.CurrentPromptVersion;
    public int MaxOutputTokens { get; set; } = 1200;
    public int ApiTimeoutSeconds { get; set; } = 90;
    public int ImageMaxWidth { get; set; } = 2560;
    public CaptureScope CaptureScope { get; set; }
    public double CaptureRegionLeft { get; set; }
    public double CaptureRegionTop { get; set; }
    public double CaptureRegionWidth { get; set; }
    public double CaptureRegionHeight { get; set; }
    public bool StoreDebugScreenshots { get; set; }
    public int SettingsSchemaVersion { get; set; } = 2;

    public HotkeyBinding CaptureHotkey { get; set; } = HotkeyBinding.CtrlAltS;
    public HotkeyBinding ClipboardHotkey { get; set; } = HotkeyBinding.CtrlAltV;
    public int ClipboardMaxCharacters { get; set; } = 48_000;
    public HotkeyBinding ToggleOverlayHotkey { get; set; } = HotkeyBinding.CtrlAltO;
    public HotkeyBinding ClearResultHotkey { get; set; } = HotkeyBinding.CtrlAltC;
    public HotkeyBinding OpenSettingsHotkey { get; set; } = HotkeyBinding.CtrlAltShiftO;
    public HotkeyBinding HistoryPreviousHotkey { get; set; } = HotkeyBinding.CtrlAltLeft;
    public HotkeyBinding HistoryNextHotkey { get; set; } = HotkeyBinding.CtrlAltRight;
    public HotkeyBinding OpacityIncreaseHotkey { get; set; } = HotkeyBinding.CtrlAltUp;
    public HotkeyBinding OpacityDecreaseHotkey { get; set; } = HotkeyBinding.CtrlAltDown;
    public double OverlayOpacity { get; set; } = 0.1;
    public double OverlayFontSize { get; set; } = 16;
    public double OverlayMaxWidth { get; set; } = 480;
    public string OverlayTextColor { get; set; } = "#F4F7FA";
    public OverlayAnchor OverlayPosition { get; set; }
    public bool UseCustomTextRegion { get; set; }
    public double TextRegionLeft { get; set; } = 16;
    public double TextRegionTop { get; set; } = 16;
    public double TextRegionWidth { get; set; } = 480;
    public double TextRegionHeight { get; set; } = 360;
    public IndicatorCorner IndicatorCorner { get; set; } = IndicatorCorner.BottomRight;
    public double IndicatorDotSize { get; set; } = 10;
    public bool StartWithWindows { get; set; }
    public bool CreateDesktopShortcut { get; set; } = true;
    public bool ShowTrayIcon { get; set; } = true;
    public int? ClearResultAfterMinutes { get; set; }
    public bool RequireLicense { get; set; }
    public DateTime? LicenseExpiresUtc { get; set; }
    public string? LicenseStatusMessage { get; set; }
}
