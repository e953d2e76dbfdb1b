namespace Pelrelia.Models;

public sealed class LicenseValidationResult
{
    public bool Success { get; init; }
    public string Message { get; init; } = string.Empty;
    public DateTime? ExpiresUtc { get; init; }

    public static LicenseValidationResult Ok(string message, DateTime? expiresUtc) =>
        new() { Success = true, Message = message, ExpiresUtc = expiresUtc };

    public static LicenseValidationResult Fail(string message) =>
        new() { Success = false, Message = message };
}
