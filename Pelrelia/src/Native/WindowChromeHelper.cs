/*
 * Changes extended style bits through GetWindowLongW and SetWindowLongW, so a WPF window lets
 * mouse clicks pass through to the windows beneath it and can later take them again.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Pelrelia.Native;

public static class WindowChromeHelper
{
    private const int GwlExStyle = -20;
    private const int WsExTransparent = 0x00000020;
    private const int WsExLayered = 0x00080000;

    /// <summary>
    /// Sets or clears WS_EX_TRANSPARENT on the window's handle, so that clicks pass through it.
    /// </summary>
    public static void MakeClickThrough(Window window, bool enable)
    {
        var handle = new WindowInteropHelper(window).Handle;
        // Until the native window exists the handle is zero and the call does nothing, so it only
        // has effect after the window has a handle.
        if (handle == IntPtr.Zero)
        {
            return;
        }

        var style = GetWindowLong(handle, GwlExStyle);
        // Enabling sets both the transparent and the layered bits; disabling clears only the
        // transparent bit and leaves layered set.
        style = enable
            ? style | WsExTransparent | WsExLayered
            : style & ~WsExTransparent;
        SetWindowLong(handle, GwlExStyle, style);
    }

    [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
    private static extern int GetWindowLong(IntPtr hWnd, int index);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
    private static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);
}
