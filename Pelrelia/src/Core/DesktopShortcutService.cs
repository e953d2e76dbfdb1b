/*
 * Creates or deletes a Pelrelia.lnk shortcut on the current user's desktop according to a boolean
 * preference. The public entry point dispatches to the create or remove path and logs any
 * exception instead of letting it escape. Creating first resolves which executable, working
 * directory and argument path the shortcut should use. It then writes the link through the
 * WScript.Shell COM object and tells the shell to refresh. Removal only deletes an existing link.
 */
using System.IO;
using System.Runtime.InteropServices;
using App.Strings;

namespace Pelrelia.Core;

/// <summary>
/// Optional user shortcut at %USERPROFILE%\Desktop\Pelrelia.lnk.
/// </summary>
public static class DesktopShortcutService
{
    public const string ShortcutFileName = "Pelrelia.lnk";

    private static readonly string[] LegacyShortcutFileNames =
    [
        "Pelrelia.lnk"
    ];

    public static void ApplyDesktopShortcutPreference(bool createShortcut, Logger logger)
    {
        try
        {
            if (createShortcut)
            {
                EnsureDesktopShortcut(logger);
            }
            else
            {
                RemoveDesktopShortcut(logger);
            }
        }
        catch (Exception ex)
        {
            logger.Error("Desktop shortcut update failed", ex);
        }
    }

    private static void EnsureDesktopShortcut(Logger logger)
    {
        if (!TryResolveLaunchTarget(out var target, out var workingDirectory, out var arguments))
        {
            logger.Info("Desktop shortcut skipped — no launch target found");
            return;
        }

        // GetFolderPath returns an empty string when the desktop folder is unavailable, and both
        // paths then do nothing silently.
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        if (string.IsNullOrEmpty(desktop))
        {
            return;
        }

        // Every listed name is deleted before the new link is written, so a file already at that
        // name is removed and then recreated.
        foreach (var legacyName in LegacyShortcutFileNames)
        {
            var legacyPath = Path.Combine(desktop, legacyName);
            if (File.Exists(legacyPath))
            {
                File.Delete(legacyPath);
            }
        }

        var linkPath = Path.Combine(desktop, ShortcutFileName);
        CreateShortcut(linkPath, target, arguments, workingDirectory);
        NotifyShellAssociationChanged();
        logger.Info($"Desktop shortcut ensured at {linkPath} -> {target}");
    }

    private static void RemoveDesktopShortcut(Logger logger)
    {
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        if (string.IsNullOrEmpty(desktop))
        {
            return;
        }

        var linkPath = Path.Combine(desktop, ShortcutFileName);
        if (!File.Exists(linkPath))
        {
            return;
        }

        File.Delete(linkPath);
        NotifyShellAssociationChanged();
        logger.Info($"Desktop shortcut removed from {linkPath}");
    }

    private static bool TryResolveLaunchTarget(out string target, out string workingDirectory, out string arguments)
    {
        target = string.Empty;
        workingDirectory = string.Empty;
        arguments = string.Empty;

        // NormalizePath prefers Pelrelia.exe beside the base directory when the process path is not
        // an .exe or is named Text124.
        var fromExe = NormalizePath(Environment.ProcessPath);
        // Fails only when no candidate exists on disk; the caller then logs that the shortcut was
        // skipped.
        if (string.IsNullOrEmpty(fromExe) || !File.Exists(fromExe))
        {
            return false;
        }

        // Falls back to the base directory, with trailing separators trimmed so the Runtime suffix
        // check below can still match.
        var appDir = Path.GetDirectoryName(fromExe) ?? AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        // Main app exe (or run from bin\Runtime) → prefer install root Pelrelia.exe
        if (appDir.EndsWith(@"\Runtime", StringComparison.OrdinalIgnoreCase))
        {
            // For example, a process at C:\App\Runtime\Pelrelia.exe gives appDir C:\App\Runtime;
            // if C:\App\Pelrelia.exe exists, the link targets it and starts in C:\App. The suffix
            // check recognises only a backslash separator.
            var parent = Directory.GetParent(appDir)?.FullName;
            if (!string.IsNullOrEmpty(parent))
            {
                var upLauncher = Path.Combine(parent, "Pelrelia.exe");
                if (File.Exists(upLauncher))
                {
                    target = upLauncher;
                    workingDirectory = parent;
                    // Arguments is a path, not flags: Pelrelia.cmd or Pelrelia.bat if present,
                    // otherwise the exe itself. Text134 is appended later.
                    arguments = ResolveLauncherArguments(parent, upLauncher);
                    return true;
                }
            }
        }

        // Otherwise the resolved process executable is used as is, starting in its own directory.
        target = fromExe;
        workingDirectory = appDir;
        arguments = ResolveLauncherArguments(appDir, fromExe);
        return true;
    }

    private static string? NormalizePath(string? path)
    {
        // Returns null only when the process path is empty and no Pelrelia.exe sits in the base
        // directory; a non-.exe path is still returned if nothing better exists.
        if (!string.IsNullOrEmpty(path)
            && path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(Path.GetFileName(path), StringTable.Text124(), StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }

        var besideApp = Path.Combine(AppContext.BaseDirectory, "Pelrelia.exe");
        if (File.Exists(besideApp))
        {
            return besideApp;
        }

        if (!string.IsNullOrEmpty(path))
        {
            return path;
        }

        return null;
    }

    private static string ResolveLauncherArguments(string appDirectory, string fallbackExe)
    {
        // Pelrelia.cmd is checked before Pelrelia.bat, so the first one found wins.
        foreach (var name in new[] { "Pelrelia.cmd", "Pelrelia.bat" })
        {
            var launcher = Path.Combine(appDirectory, name);
            if (File.Exists(launcher))
            {
                return launcher;
            }
        }

        return fallbackExe;
    }

    private static void CreateShortcut(
        string linkPath,
        string targetPath,
        string arguments,
        string workingDirectory)
    {
        // Late-bound COM: a missing WScript.Shell ProgID throws InvalidOperationException, which
        // ApplyDesktopShortcutPreference catches and logs.
        var shellType = Type.GetTypeFromProgID("WScript.Shell")
            ?? throw new InvalidOperationException("WScript.Shell is not available.");
        dynamic shell = Activator.CreateInstance(shellType)
            ?? throw new InvalidOperationException("Could not create WScript.Shell.");

        // CreateShortcut on an existing path opens that link, and Save overwrites it.
        dynamic link = shell.CreateShortcut(linkPath);
        link.TargetPath = targetPath;
        link.WorkingDirectory = workingDirectory;
        // Text134 is appended directly, with no separator added here.
        link.Arguments = arguments + StringTable.Text134();
        link.Description = "Pelrelia — local screen text to clipboard";
        link.Save();
    }

    private static void NotifyShellAssociationChanged()
    {
        try
        {
            // SHCNE_ASSOCCHANGED with null items asks the shell to refresh so desktop icons
            // update. Any failure of this call is ignored, since the shortcut has already been
            // written or deleted.
            const int shcneAssocChanged = 0x08000000;
            SHChangeNotify(shcneAssocChanged, 0, IntPtr.Zero, IntPtr.Zero);
        }
        catch
        {
        }
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);
}
