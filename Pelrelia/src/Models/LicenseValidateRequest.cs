using System.Text.Json.Serialization;

namespace Pelrelia.Models;

public sealed class LicenseValidateRequest
{
    [JsonPropertyName("license_key")]
    public string LicenseKey { get; set; } = string.Empty;

    [JsonPropertyName("machine_id")]
    public string MachineId { get; set; } = string.Empty;

    [JsonPropertyName("product_id")]
    public string ProductId { get; set; } = "pelrelia";

    [JsonPropertyName("app_version")]
    public string AppVersion { get; set; } = "1.0.37";
}
