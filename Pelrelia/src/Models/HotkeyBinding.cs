using System.Collections.Generic;
using App.Strings;

namespace Pelrelia.Models;

public sealed class HotkeyBinding
{
    private const uint ModAlt = 1;
    private const uint ModControl = 2;
    private const uint ModShift = 4;
    private const uint ModWin = 8;

    public uint Modifiers { get; set; }
    public uint VirtualKey { get; set; }

    public static HotkeyBinding CtrlAltS => new() { Modifiers = ModControl | ModAlt, VirtualKey = 0x53 };
    public static HotkeyBinding CtrlAltO => new() { Modifiers = ModControl | ModAlt, VirtualKey = 0x4F };
    public static HotkeyBinding CtrlAltC => new() { Modifiers = ModControl | ModAlt, VirtualKey = 0x43 };
    public static HotkeyBinding CtrlAltShiftO => new() { Modifiers = ModControl | ModAlt | ModShift, VirtualKey = 0x4F };
    public static HotkeyBinding CtrlAltLeft => new() { Modifiers = ModControl | ModAlt, VirtualKey = 0x25 };
    public static HotkeyBinding CtrlAltRight => new() { Modifiers = ModControl | ModAlt, VirtualKey = 0x27 };
    public static HotkeyBinding CtrlAltUp => new() { Modifiers = ModControl | ModAlt, VirtualKey = 0x26 };
    public static HotkeyBinding CtrlAltDown => new() { Modifiers = ModControl | ModAlt, VirtualKey = 0x28 };
    public static HotkeyBinding CtrlAltV => new() { Modifiers = ModControl | ModAlt, VirtualKey = 0x56 };

    public override string ToString()
    {
        var parts = new List<string>();
        if ((Modifiers & ModControl) != 0) parts.Add("Ctrl");
        if ((Modifiers & ModAlt) != 0) parts.Add("Alt");
        if ((Modifiers & ModShift) != 0) parts.Add("Shift");
        if ((Modifiers & ModWin) != 0) parts.Add("Win");
        parts.Add(StringTable.Text33() + VirtualKey.ToString(StringTable.Text34()));
        return string.Join("+", parts);
    }
}
