/*
 * Supplies capture-region defaults in WPF device-independent units: the virtual screen spanning
 * all monitors when no usable region is saved, and a test for a centered small region derived from
 * the work area.
 */
using System.Windows;

namespace Pelrelia.Models;

public static class ScreenBoundsHelper
{
    public static (double Left, double Top, double Width, double Height) GetVirtualScreenBounds()
    {
        return (
            SystemParameters.VirtualScreenLeft,
            SystemParameters.VirtualScreenTop,
            SystemParameters.VirtualScreenWidth,
            SystemParameters.VirtualScreenHeight);
    }

    public static void EnsureCaptureRegionDefaults(AppConfig config)
    {
        // A zero or negative width or height counts as unset; left and top are not checked, since
        // they can be negative when a monitor sits left of or above the primary.
        if (config.CaptureRegionWidth > 0 && config.CaptureRegionHeight > 0)
        {
            return;
        }

        ApplyFullScreenCaptureDefault(config);
    }

    public static void ApplyFullScreenCaptureDefault(AppConfig config)
    {
        var bounds = GetVirtualScreenBounds();
        config.CaptureRegionLeft = bounds.Left;
        config.CaptureRegionTop = bounds.Top;
        config.CaptureRegionWidth = bounds.Width;
        config.CaptureRegionHeight = bounds.Height;
    }

    /// <summary>Detects a legacy or accidental small default (~600×400 centered).</summary>
    public static bool LooksLikeAccidentalSmallDefault(AppConfig config)
    {
        var work = SystemParameters.WorkArea;
        // For a 1920×1040 work area at the origin, width 1056 clamps to 720 and height 468 stays,
        // giving 720×468 at (600, 286); each of the four values must lie within 8 units.
        var expectedWidth = Math.Clamp(work.Width * 0.55, 320, 720);
        var expectedHeight = Math.Clamp(work.Height * 0.45, 240, 540);
        var centeredLeft = work.Left + (work.Width - expectedWidth) / 2;
        var centeredTop = work.Top + (work.Height - expectedHeight) / 2;

        return Math.Abs(config.CaptureRegionWidth - expectedWidth) < 8 &&
               Math.Abs(config.CaptureRegionHeight - expectedHeight) < 8 &&
               Math.Abs(config.CaptureRegionLeft - centeredLeft) < 8 &&
               Math.Abs(config.CaptureRegionTop - centeredTop) < 8;
    }
}
