/*
 * Declares user32 P/Invoke signatures for screen metrics, registering and unregistering global
 * hotkeys, finding the foreground window and reading its monitor's bounds. The two structs mirror
 * the Win32 RECT and MONITORINFO layouts.
 */
using System.Runtime.InteropServices;

namespace Interop.Win32;

internal static class NativeMethods
{
    /// <summary>
    /// Field order and sequential layout must match Win32 RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// As Win32 requires, Size must hold the struct's byte size before GetMonitorInfo is called.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MonitorInfo
    {
        public int Size;
        public WindowRect Monitor;
        public WindowRect WorkArea;
        public uint Flags;
    }

    [DllImport("user32.dll")]
    public static extern int GetSystemMetrics(int index);

    /// <summary>
    /// With SetLastError, Marshal.GetLastWin32Error can report why a hotkey could not be
    /// registered.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint virtualKey);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);
}
