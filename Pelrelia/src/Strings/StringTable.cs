using Pelrelia.Models;

namespace App.Strings;

/// <summary>
/// The strings that the call sites name by number, each the value its callers need.
/// </summary>
public static class StringTable
{
    /// <summary>Environment variable that the launcher sets on the app it starts.</summary>
    public static string Text0() => "PELRELIA_SKIP_STARTUP_SPLASH";

    /// <summary>The launcher's value for Text0.</summary>
    public static string Text1() => "1";

    /// <summary>The current (v4) default prompt.</summary>
    public static string Text25() => DefaultPrompts.ClipboardAnalysis;

    /// <summary>Default overlay text colour.</summary>
    public static string Text26() => "#F4F7FA";

    /// <summary>Prefix of a hotkey's virtual key.</summary>
    public static string Text33() => "0x";

    /// <summary>Format of a hotkey's virtual key.</summary>
    public static string Text34() => "X2";

    /// <summary>Settings file name.</summary>
    public static string Text110() => "config.json";

    /// <summary>The v2 default prompt.</summary>
    public static string Text112() => DefaultPrompts.LegacyAnalysisV2;

    /// <summary>The v3 default prompt.</summary>
    public static string Text113() => DefaultPrompts.LegacyAnalysisV3;

    /// <summary>The .NET host, which is not the app's own executable.</summary>
    public static string Text124() => "dotnet.exe";

    /// <summary>Appended to the desktop shortcut's arguments.</summary>
    public static string Text134() => "";

    /// <summary>Between a question's number and its statement.</summary>
    public static string Text168() => ": ";
}
