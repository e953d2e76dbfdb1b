using System.Windows.Media;

namespace Pelrelia.Theme.Helpers;

/// <summary>
/// Small shared palette. Every brush is frozen so it can be reused from any thread.
/// </summary>
public static class PelreliaColors
{
    /// <summary>Window background.</summary>
    public static readonly SolidColorBrush SurfaceBrush = Create(0xF7, 0xF8, 0xFA);

    /// <summary>Default text on the surface.</summary>
    public static readonly SolidColorBrush OnSurfaceBrush = Create(0x1C, 0x1F, 0x26);

    /// <summary>Muted grey-blue for hints and neutral status text.</summary>
    public static readonly SolidColorBrush OnSurfaceVariantBrush = Create(0x5A, 0x64, 0x78);

    /// <summary>Red for failures.</summary>
    public static readonly SolidColorBrush ErrorBrush = Create(0xC6, 0x28, 0x28);

    /// <summary>Green for successful checks.</summary>
    public static readonly SolidColorBrush SuccessBrush = Create(0x2E, 0x7D, 0x32);

    private static SolidColorBrush Create(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }
}
