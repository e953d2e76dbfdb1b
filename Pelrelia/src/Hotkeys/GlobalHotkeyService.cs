/*
 * Registers system-wide keyboard shortcuts against an existing WPF window handle and runs a
 * callback when Windows reports one was pressed. Register records an id-to-callback entry only
 * after the native registration succeeds, and a hook on the window's message loop looks that id up
 * when a hotkey message arrives. ApplyBindings gives the nine configured shortcuts fixed ids 1 to
 * 9, and Dispose releases every registered id and detaches the hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Pelrelia.Models;
using Interop.Win32;

namespace Pelrelia.Hotkeys;

public sealed class GlobalHotkeyService : IDisposable
{
    /// <summary>
    /// Win32 WM_HOTKEY message; its wParam carries the id that was passed to RegisterHotKey.
    /// </summary>
    private const int WmHotkey = 0x0312;

    private readonly HwndSource _source;
    private readonly Dictionary<int, Action> _handlers = new();
    private bool _disposed;

    public event Action<string>? RegistrationFailed;

    public GlobalHotkeyService(IntPtr windowHandle)
    {
        // FromHwnd returns null when the handle has no WPF source, so a bad handle fails here
        // instead of at the first registration.
        _source = HwndSource.FromHwnd(windowHandle) ?? throw new InvalidOperationException("Fenêtre hôte invalide.");
        _source.AddHook(WndProc);
    }

    public bool Register(int id, HotkeyBinding binding, Action handler)
    {
        // Releasing the id first makes re-registration replace the old binding; if the new one
        // then fails, the id is left with no binding rather than the previous one.
        Unregister(id);
        if (!NativeMethods.RegisterHotKey(_source.Handle, id, binding.Modifiers, binding.VirtualKey))
        {
            RegistrationFailed?.Invoke($"Raccourci déjà utilisé ou bloqué (id {id}) : {binding}");
            return false;
        }

        _handlers[id] = handler;
        return true;
    }

    public void Unregister(int id)
    {
        if (_handlers.Remove(id))
        {
            NativeMethods.UnregisterHotKey(_source.Handle, id);
        }
    }

    public void ApplyBindings(
        AppConfig config,
        Action onCapture,
        Action onToggleOverlay,
        Action onClear,
        Action onSettings,
        Action onHistoryPrevious,
        Action onHistoryNext,
        Action onOpacityIncrease,
        Action onOpacityDecrease,
        Action onClipboard)
    {
        // Return values are ignored: a shortcut that fails raises RegistrationFailed and the
        // remaining ones are still registered.
        Register(1, config.CaptureHotkey, onCapture);
        Register(2, config.ToggleOverlayHotkey, onToggleOverlay);
        Register(3, config.ClearResultHotkey, onClear);
        Register(4, config.OpenSettingsHotkey, onSettings);
        Register(5, config.HistoryPreviousHotkey, onHistoryPrevious);
        Register(6, config.HistoryNextHotkey, onHistoryNext);
        Register(7, config.OpacityIncreaseHotkey, onOpacityIncrease);
        Register(8, config.OpacityDecreaseHotkey, onOpacityDecrease);
        Register(9, config.ClipboardHotkey, onClipboard);
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WmHotkey)
        {
            int id = wParam.ToInt32();
            if (_handlers.TryGetValue(id, out var handler))
            {
                handler();
                handled = true;
            }
        }

        return IntPtr.Zero;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        foreach (var id in _handlers.Keys.ToList())
        {
            NativeMethods.UnregisterHotKey(_source.Handle, id);
        }

        _handlers.Clear();
        _source.RemoveHook(WndProc);
    }
}
