using System.Windows;

namespace Pelrelia.Theme.Helpers;

/// <summary>
/// Applies the Pelrelia palette to a window.
/// </summary>
public static class ThemeWindowHelper
{
    /// <summary>
    /// Sets background and foreground and registers the palette brushes as window resources
    /// ("PelreliaSurface", "PelreliaOnSurface", "PelreliaOnSurfaceVariant", "PelreliaError", "PelreliaSuccess").
    /// Call right after InitializeComponent.
    /// </summary>
    public static void ApplyChrome(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        window.Resources["PelreliaSurface"] = PelreliaColors.SurfaceBrush;
        window.Resources["PelreliaOnSurface"] = PelreliaColors.OnSurfaceBrush;
        window.Resources["PelreliaOnSurfaceVariant"] = PelreliaColors.OnSurfaceVariantBrush;
        window.Resources["PelreliaError"] = PelreliaColors.ErrorBrush;
        window.Resources["PelreliaSuccess"] = PelreliaColors.SuccessBrush;
        window.Background = PelreliaColors.SurfaceBrush;
        window.Foreground = PelreliaColors.OnSurfaceBrush;
    }
}
