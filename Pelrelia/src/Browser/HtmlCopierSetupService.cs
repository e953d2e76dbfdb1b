/*
 * Opens a setup web page, using the trimmed PELRELIA_HTML_COPIER_SETUP_URL environment variable
 * when it is non-blank and DefaultSetupUrl otherwise, then logs the address used.
 */
using System.Diagnostics;

namespace Pelrelia.Browser;

public static class HtmlCopierSetupService
{
    public const string DefaultSetupUrl = "https://tools-setup.example/tools/html-copier";

    public static void OpenSetupPage(Core.Logger? logger = null)
    {
        var configuredUrl = Environment.GetEnvironmentVariable("PELRELIA_HTML_COPIER_SETUP_URL")?.Trim();
        var url = string.IsNullOrWhiteSpace(configuredUrl) ? DefaultSetupUrl : configuredUrl;

        // UseShellExecute hands the address to the shell's registered handler; if Process.Start
        // throws, the log line is never reached.
        Process.Start(new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        });

        logger?.Info("Opened HTML Copier setup page: " + url);
    }
}
