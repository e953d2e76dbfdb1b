using System.Windows;

namespace Pelrelia.Theme.Helpers;

/// <summary>
/// Applies the Pelrelia palette to a window.
/// </summary>
public static class ThemeWindowHelper
{
    /// <summary>
    /// Sets background and foreground from the palette and registers the status brushes as window
    /// resources "PelreliaOnSurfaceVariant" and "PelreliaError". Call right after InitializeComponent.
    /// </summary>
    public static void ApplyChrome(Window window)
    {
        window.Resources["PelreliaOnSurfaceVariant"] = PelreliaColors.OnSurfaceVariantBrush;
        window.Resources["PelreliaError"] = PelreliaColors.ErrorBrush;
        window.Background = PelreliaColors.SurfaceBrush;
        window.Foreground = PelreliaColors.OnSurfaceBrush;
    }
}
