/*
 * Builds a short machine id: the SHA-256 of machine name, user name and OS version joined by '|',
 * kept as its first 16 hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace Pelrelia.Licensing;

public static class LicenseMachineId
{
    public static string Get()
    {
        var raw = $"{Environment.MachineName}|{Environment.UserName}|{Environment.OSVersion}";
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(hash)[..16];
    }
}
