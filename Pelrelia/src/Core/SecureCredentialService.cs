/*
 * Stores an API key and a license key as separate files under AppDataPaths.RootDirectory, each
 * encrypted with Windows DPAPI for the current user. The public getters, setters and clear methods
 * for both keys funnel into one pair of load and save helpers.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Pelrelia.Models;

namespace Pelrelia.Core;

public sealed class SecureCredentialService
{
    private const string ApiKeyFile = "openai-api-key.dat";
    private const string LicenseKeyFile = "license-key.dat";

    private readonly string _apiKeyPath;
    private readonly string _licenseKeyPath;

    public SecureCredentialService()
    {
        var dir = AppDataPaths.RootDirectory;
        _apiKeyPath = Path.Combine(dir, ApiKeyFile);
        _licenseKeyPath = Path.Combine(dir, LicenseKeyFile);
    }

    /// <summary>
    /// Checks only that the file exists, not that it can be decrypted.
    /// </summary>
    public bool HasApiKey() => File.Exists(_apiKeyPath);

    public string? GetApiKey() => LoadProtected(_apiKeyPath);

    public void SetApiKey(string apiKey) => SaveProtected(_apiKeyPath, apiKey);

    public void ClearApiKey()
    {
        if (File.Exists(_apiKeyPath))
        {
            File.Delete(_apiKeyPath);
        }
    }

    public bool HasLicenseKey() => File.Exists(_licenseKeyPath);

    public string? GetLicenseKey() => LoadProtected(_licenseKeyPath);

    public void SetLicenseKey(string licenseKey) => SaveProtected(_licenseKeyPath, licenseKey);

    public void ClearLicenseKey()
    {
        if (File.Exists(_licenseKeyPath))
        {
            File.Delete(_licenseKeyPath);
        }
    }

    private static string? LoadProtected(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        var protectedBytes = File.ReadAllBytes(path);
        // CurrentUser scope with no extra entropy means only the same Windows user can decrypt;
        // otherwise Unprotect throws CryptographicException to the caller.
        var plain = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
        return Encoding.UTF8.GetString(plain);
    }

    private static void SaveProtected(string path, string value)
    {
        var plain = Encoding.UTF8.GetBytes(value);
        var protectedBytes = ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);
        // Overwrites any previous key file completely.
        File.WriteAllBytes(path, protectedBytes);
    }
}
