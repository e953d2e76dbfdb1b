/*
 * A borderless, zero-size window placed far off screen, never activated, shown in the taskbar or
 * made visible, which exists only to own a native window handle.
 */
using System;
using System.Windows;

namespace Pelrelia.Hotkeys;

public sealed class HotkeyHostWindow : Window
{
    public HotkeyHostWindow()
    {
        Width = 0;
        Height = 0;
        WindowStyle = WindowStyle.None;
        ShowInTaskbar = false;
        ShowActivated = false;
        Visibility = Visibility.Hidden;
        Left = -10000;
        Top = -10000;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        Hide();
    }
}
