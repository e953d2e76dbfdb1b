/*
 * Picks the license server base URL, preferring a non-blank PELRELIA_LICENSE_SERVER_URL
 * environment value over the built-in default, and appends the validation path after dropping
 * trailing slashes so no double slash appears.
 */
using System;
using System.Runtime.CompilerServices;

namespace Pelrelia.Licensing;

public static class LicenseEndpoints
{
    public const string DefaultServerUrl = "https://license-server.example";

    public static string GetServerUrl()
    {
        var stored = Environment.GetEnvironmentVariable("PELRELIA_LICENSE_SERVER_URL")?.Trim();
        if (!string.IsNullOrWhiteSpace(stored))
        {
            return stored;
        }

        return DefaultServerUrl;
    }

    public static string ValidateEndpoint() => GetServerUrl().TrimEnd('/') + "/api/validate";
}
