/*
 * Resolves the per-user local application data folder and its logs and debug-screenshots
 * subfolders, creating each directory on every access so callers can write into the returned path
 * at once. The first read of RootDirectory also runs a one-time migration that either moves the
 * legacy folder into place or merges its top-level entries into an existing folder without
 * replacing anything already there.
 */
using System;
using System.IO;

namespace Pelrelia.Core;

public static class AppDataPaths
{
    public const string FolderName = "Pelrelia";
    private const string LegacyFolderName = "Pelrelia";
    /// <summary>
    /// Set before the migration does any work, so a migration that throws is not attempted again
    /// for the rest of the process.
    /// </summary>
    private static bool _migrationChecked;

    public static string RootDirectory
    {
        get
        {
            // Runs before the path is built so the migrated folder is the one created and
            // returned; later calls return at once.
            MigrateLegacyFolderIfNeeded();
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                FolderName);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public static string LogsDirectory
    {
        get
        {
            var dir = Path.Combine(RootDirectory, "logs");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public static string DebugScreenshotsDirectory
    {
        get
        {
            var dir = Path.Combine(RootDirectory, "debug-screenshots");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    private static void MigrateLegacyFolderIfNeeded()
    {
        if (_migrationChecked)
        {
            return;
        }

        _migrationChecked = true;

        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var legacyRoot = Path.Combine(localAppData, LegacyFolderName);
        var newRoot = Path.Combine(localAppData, FolderName);

        if (!Directory.Exists(legacyRoot))
        {
            return;
        }

        if (!Directory.Exists(newRoot))
        {
            Directory.Move(legacyRoot, newRoot);
            return;
        }

        // Merge legacy files without overwriting existing Pelrelia data.
        foreach (var file in Directory.EnumerateFiles(legacyRoot))
        {
            var target = Path.Combine(newRoot, Path.GetFileName(file));
            if (!File.Exists(target))
            {
                File.Move(file, target);
            }
        }

        // Only top-level entries are merged: a legacy subfolder whose name already exists in the
        // new root stays where it is, with no recursive merge of its contents.
        foreach (var dir in Directory.EnumerateDirectories(legacyRoot))
        {
            var name = Path.GetFileName(dir);
            var target = Path.Combine(newRoot, name);
            if (!Directory.Exists(target))
            {
                Directory.Move(dir, target);
            }
        }
    }
}
