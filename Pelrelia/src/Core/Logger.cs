/*
 * Appends timestamped INFO and ERROR lines to a per-day file in AppDataPaths.LogsDirectory.
 */
using System.IO;

namespace Pelrelia.Core;

public sealed class Logger
{
    private readonly object _sync = new();
    private readonly string _path;

    public Logger()
    {
        var dir = AppDataPaths.LogsDirectory;
        // The UTC date is fixed at construction, so one instance keeps writing to that day's file
        // past midnight.
        _path = Path.Combine(dir, $"pelrelia-{DateTime.UtcNow:yyyyMMdd}.log");
    }

    public void Info(string message) => Write("INFO", message);

    public void Error(string message, Exception? ex = null)
    {
        var line = ex is null ? message : $"{message} | {ExceptionFormatter.Format(ex)}";
        Write("ERROR", line);
    }

    private void Write(string level, string message)
    {
        var line = $"{DateTime.UtcNow:O} [{level}] {message}";
        // The lock serialises appends only among callers of this instance.
        lock (_sync)
        {
            File.AppendAllText(_path, line + Environment.NewLine);
        }
    }
}
