/*
 * Turns a color string such as "#FF8800" or a named WPF color into a frozen SolidColorBrush; blank
 * or unparsable input returns the fallback, white when none is given.
 */
using System.Windows.Media;

namespace Pelrelia.Models;

public static class OverlayColorHelper
{
    public static Brush ToBrush(string hex, Brush? fallback = null)
    {
        fallback ??= Brushes.White;
        if (string.IsNullOrWhiteSpace(hex))
        {
            return fallback;
        }

        try
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex.Trim())!);
            brush.Freeze();
            return brush;
        }
        catch
        {
            return fallback;
        }
    }
}
