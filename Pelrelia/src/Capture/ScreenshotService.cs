/*
 * Captures the screen area chosen by AppConfig.CaptureScope into PNG bytes. It returns the pixel
 * size and the top-left screen offset so image positions can be mapped back to the screen. Bounds
 * come from the foreground window's monitor, a custom region scaled from DIPs to pixels, or the
 * whole virtual screen for any other scope.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Pelrelia.Models;
using Interop.Win32;
using static Interop.Win32.NativeMethods;

namespace Pelrelia.Capture;

public sealed class ScreenshotService
{
    public CaptureResult Capture(AppConfig config)
    {
        var captureRect = ResolveCaptureBounds(config);
        var width = captureRect.Right - captureRect.Left;
        var height = captureRect.Bottom - captureRect.Top;

        // A zero or negative size, such as a custom region of zero width, is rejected before a
        // Bitmap is created.
        if (width <= 0 || height <= 0)
        {
            throw new InvalidOperationException("キャプチャ範囲が無効です。");
        }

        using var bitmap = new Bitmap(width, height);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            // Source coordinates are physical screen pixels and can be negative when monitors sit
            // left of or above the primary one.
            graphics.CopyFromScreen(captureRect.Left, captureRect.Top, 0, 0, new Size(width, height));
        }

        using var stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Png);
        return new CaptureResult
        {
            PngBytes = stream.ToArray(),
            Width = width,
            Height = height,
            CaptureLeft = captureRect.Left,
            CaptureTop = captureRect.Top
        };
    }

    private static WindowRect ResolveCaptureBounds(AppConfig config)
    {
        return config.CaptureScope switch
        {
            CaptureScope.ActiveMonitor => GetForegroundMonitorBounds(),
            CaptureScope.CustomRegion => ResolveCustomRegionBounds(config),
            _ => ScreenMetrics.GetVirtualScreenRect()
        };
    }

    private static WindowRect ResolveCustomRegionBounds(AppConfig config)
    {
        // Runs before the region values are read, so the scaling sees whatever it leaves in
        // config.
        ScreenBoundsHelper.EnsureCaptureRegionDefaults(config);
        return ScreenMetrics.ScaleRectToPixels(
            config.CaptureRegionLeft,
            config.CaptureRegionTop,
            config.CaptureRegionWidth,
            config.CaptureRegionHeight);
    }

    private static WindowRect GetForegroundMonitorBounds()
    {
        var foreground = GetForegroundWindow();
        var monitor = MonitorFromWindow(foreground, 2);
        var info = new MonitorInfo { Size = Marshal.SizeOf<MonitorInfo>() };
        // Size must be set before GetMonitorInfo. If there is no monitor handle or the query
        // fails, the whole virtual screen is used instead.
        if (monitor != IntPtr.Zero && GetMonitorInfo(monitor, ref info))
        {
            return info.Monitor;
        }

        return ScreenMetrics.GetVirtualScreenRect();
    }
}
