/*
 * Converts WPF device-independent units to physical pixels and reports virtual screen bounds in
 * both systems. GetVirtualScreenRect gives pixels from GetSystemMetrics, while
 * GetVirtualScreenBounds gives WPF units from SystemParameters. The scale factor comes from the
 * desktop device context relative to 96 DPI.
 */
using System.Drawing;
using System.Windows;

namespace Interop.Win32;

internal static class ScreenMetrics
{
    public static (double DpiX, double DpiY) GetDpiScale()
    {
        using var graphics = Graphics.FromHwnd(IntPtr.Zero);
        // Example: a 144 DPI desktop gives a scale of 1.5 on each axis.
        return (graphics.DpiX / 96.0, graphics.DpiY / 96.0);
    }

    public static NativeMethods.WindowRect GetVirtualScreenRect()
    {
        // The four metrics are taken as left, top, width and height; right and bottom are formed
        // by adding the size to the origin.
        var left = NativeMethods.GetSystemMetrics(76);
        var top = NativeMethods.GetSystemMetrics(77);
        var width = NativeMethods.GetSystemMetrics(78);
        var height = NativeMethods.GetSystemMetrics(79);

        return new NativeMethods.WindowRect
        {
            Left = left,
            Top = top,
            Right = left + width,
            Bottom = top + height
        };
    }

    public static NativeMethods.WindowRect ScaleRectToPixels(double leftDip, double topDip, double widthDip, double heightDip)
    {
        var (dpiX, dpiY) = GetDpiScale();
        // Edges are rounded separately rather than the size. Example at 1.5 with left 10.3 and
        // width 100: left round(15.45) = 15, right round(165.45) = 165, giving 150 pixels.
        var left = (int)Math.Round(leftDip * dpiX);
        var top = (int)Math.Round(topDip * dpiY);
        var right = (int)Math.Round((leftDip + widthDip) * dpiX);
        var bottom = (int)Math.Round((topDip + heightDip) * dpiY);

        return new NativeMethods.WindowRect
        {
            Left = left,
            Top = top,
            Right = right,
            Bottom = bottom
        };
    }

    public static (int Width, int Height) GetRectSize(NativeMethods.WindowRect bounds)
    {
        // Assumes Right and Bottom are not below Left and Top; otherwise the sizes come out
        // negative.
        return (bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);
    }

    public static string FormatRect(NativeMethods.WindowRect bounds)
    {
        var (width, height) = GetRectSize(bounds);
        // Example output: "1920x1080 at (0, 0)".
        return $"{width}x{height} at ({bounds.Left}, {bounds.Top})";
    }

    public static (double Left, double Top, double Width, double Height) GetVirtualScreenBounds()
    {
        return (
            SystemParameters.VirtualScreenLeft,
            SystemParameters.VirtualScreenTop,
            SystemParameters.VirtualScreenWidth,
            SystemParameters.VirtualScreenHeight);
    }
}
