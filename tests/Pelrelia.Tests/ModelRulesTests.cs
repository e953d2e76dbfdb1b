/*
 * Pins three model rules: how hotkeys print, how the legacy prompt is recognised, and the limits
 * on overlay opacity.
 */
using Pelrelia.Models;
using Xunit;

namespace Pelrelia.Tests;

public sealed class ModelRulesTests
{
    [Fact]
    public void HotkeyBinding_PrintsModifiersThenTheVirtualKeyInHex()
    {
        Assert.Equal("Ctrl+Alt+0x53", HotkeyBinding.CtrlAltS.ToString());
        Assert.Equal("Ctrl+Alt+Shift+0x4F", HotkeyBinding.CtrlAltShiftO.ToString());
    }

    [Fact]
    public void IsLegacyPrompt_MatchesAStoredV1TemplateAlone()
    {
        // Whitespace around the stored V1 template still matches, while the V2 template does not
        // count as V1.
        Assert.True(DefaultPrompts.IsLegacyPrompt("  " + DefaultPrompts.LegacyAnalysisV1 + "\n"));
        Assert.False(DefaultPrompts.IsLegacyPrompt(DefaultPrompts.LegacyAnalysisV2));
    }

    [Fact]
    public void OpacitySteps_StopAtFiveAndFiftyPercent()
    {
        // Twenty upward steps from 0.1 stop at 50%, and two steps down from 0.1 stop at 5%.
        var opacity = 0.1;
        for (var i = 0; i < 20; i++)
        {
            opacity = OverlayOpacitySettings.Clamp(opacity + OverlayOpacitySettings.Step);
        }

        Assert.Equal(50, OverlayOpacitySettings.ToPercent(opacity));
        Assert.Equal(5, OverlayOpacitySettings.ToPercent(OverlayOpacitySettings.Clamp(0.1 - 2 * OverlayOpacitySettings.Step)));
    }
}
