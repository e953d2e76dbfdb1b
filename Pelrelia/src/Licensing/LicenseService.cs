/*
 * Decides whether the app counts as licensed, builds the French status text for it, and checks
 * license keys against the license server. Validation posts the key with a machine id and app
 * version; ApplyValidationSuccess then stores the key through SecureCredentialService and saves
 * the returned expiry and message in AppConfig. Local checks never contact the server: a license
 * counts as valid while a key is stored and the saved expiry is still in the future.
 * TryRefreshStoredLicenseAsync repeats validation for the stored key and saves either outcome.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Pelrelia.Core;
using Pelrelia.Models;

namespace Pelrelia.Licensing;

public sealed class LicenseService
{
    /// <summary>
    /// One client shared by all requests; a server that does not answer within 20 seconds ends as
    /// an exception caught in ValidateOnlineAsync.
    /// </summary>
    private static readonly HttpClient Http = new()
    {
        Timeout = TimeSpan.FromSeconds(20)
    };

    /// <summary>
    /// Licence serveur temporairement désactivée : l’app fonctionne sans validation en ligne.
    /// Mettre à <c>true</c> pour réactiver le flux habituel (clé + entitlement serveur).
    /// </summary>
    public static bool EnforcementEnabled { get; set; }

    private readonly SecureCredentialService _credentials;
    private readonly ConfigService _configService;
    private readonly Logger _logger;

    public LicenseService(SecureCredentialService credentials, ConfigService configService, Logger logger)
    {
        _credentials = credentials;
        _configService = configService;
        _logger = logger;
    }

    /// <summary>Licence serveur requise et validée (hors maintenance).</summary>
    public bool IsLicensed(AppConfig config)
    {
        if (!EnforcementEnabled || !config.RequireLicense)
        {
            return true;
        }

        return IsLicensedOnline(config);
    }

    public string GetStatusText(AppConfig config)
    {
        // With enforcement off the text still reflects a saved license: a stored key with a future
        // expiry shows its date, a stored key without one is shown as registered.
        if (!EnforcementEnabled)
        {
            if (IsLicensedOnline(config))
            {
                var expires = config.LicenseExpiresUtc!.Value.ToLocalTime();
                return $"Licence valide jusqu’au {expires:d MMMM yyyy à HH:mm} ✓";
            }

            if (_credentials.HasLicenseKey())
            {
                return "Licence enregistrée (serveur licence désactivé — l’app fonctionne sans serveur)";
            }

            return "Licence non requise (serveur licence désactivé)";
        }

        if (!config.RequireLicense)
        {
            return "Licence non requise (mode maintenance)";
        }

        if (!IsLicensedOnline(config))
        {
            if (!_credentials.HasLicenseKey())
            {
                return "Licence non configurée";
            }

            if (!config.LicenseExpiresUtc.HasValue)
            {
                return "Licence invalide ou expirée — renouvelez pour continuer";
            }

            // Trim removes the trailing space when LicenseStatusMessage is null; otherwise an
            // expired key shows the renewal text followed by the saved server message.
            return ("Licence invalide ou expirée — renouvelez pour continuer. " +
                    config.LicenseStatusMessage).Trim();
        }

        var expiresLocal = config.LicenseExpiresUtc!.Value.ToLocalTime();
        return ($"Licence valide jusqu’au {expiresLocal:d MMMM yyyy à HH:mm}. " +
               config.LicenseStatusMessage).Trim();
    }

    /// <summary>
    /// Needs a stored key and a saved expiry later than now, so a key whose expiry passed an hour
    /// ago returns false until a refresh saves a new date.
    /// </summary>
    private bool IsLicensedOnline(AppConfig c)
    {
        if (!_credentials.HasLicenseKey())
        {
            return false;
        }

        if (!c.LicenseExpiresUtc.HasValue)
        {
            return false;
        }

        return c.LicenseExpiresUtc.Value > DateTime.UtcNow;
    }

    public async Task<LicenseValidationResult> ValidateOnlineAsync(
        AppConfig config,
        string licenseKey,
        CancellationToken cancellationToken = default)
    {
        var key = licenseKey.Trim();
        if (string.IsNullOrWhiteSpace(key))
        {
            return LicenseValidationResult.Fail("Clé de licence vide.");
        }

        var endpoint = LicenseEndpoints.ValidateEndpoint();
        var body = new LicenseValidateRequest
        {
            LicenseKey = key,
            MachineId = LicenseMachineId.Get(),
            AppVersion = GetAppVersion()
        };

        try
        {
            using var response = await Http.PostAsJsonAsync(endpoint, body, cancellationToken);
            // The body is parsed before the status is checked so the server's message can be shown
            // for error responses too; a body that is not JSON throws and lands in the catch
            // below.
            var payload = await response.Content.ReadFromJsonAsync<LicenseValidateResponse>(cancellationToken);

            if (payload is null)
            {
                return LicenseValidationResult.Fail(
                    $"Réponse serveur invalide (HTTP {(int)response.StatusCode}).");
            }

            if (!response.IsSuccessStatusCode)
            {
                return LicenseValidationResult.Fail(
                    payload.Message ?? $"Serveur indisponible (HTTP {(int)response.StatusCode}).");
            }

            if (!payload.Valid)
            {
                return LicenseValidationResult.Fail(payload.Message ?? "Licence refusée.");
            }

            // A success without an expiry date is treated as valid for 30 days from now.
            var expires = payload.ExpiresAt?.ToUniversalTime() ?? DateTime.UtcNow.AddDays(30);
            return LicenseValidationResult.Ok(
                payload.Message ?? "Licence valide.",
                expires);
        }
        catch (Exception ex)
        {
            // Every failure, including cancellation through the token or the client timeout, is
            // logged and returned as a failed result instead of being thrown.
            _logger.Error("License validation request failed", ex);
            return LicenseValidationResult.Fail("Impossible de joindre le serveur de licence. Vérifiez la connexion et l’URL du serveur.\n\nDétail : " + ex.Message);
        }
    }

    public void ApplyValidationSuccess(AppConfig config, string licenseKey, LicenseValidationResult result)
    {
        _credentials.SetLicenseKey(licenseKey.Trim());
        config.LicenseExpiresUtc = result.ExpiresUtc;
        config.LicenseStatusMessage = result.Message;
        _configService.Save(config);
    }

    public void ClearLicense(AppConfig config)
    {
        _credentials.ClearLicenseKey();
        config.LicenseExpiresUtc = null;
        config.LicenseStatusMessage = null;
        _configService.Save(config);
    }

    public async Task TryRefreshStoredLicenseAsync(AppConfig config, CancellationToken cancellationToken = default)
    {
        if (!EnforcementEnabled || !config.RequireLicense || !_credentials.HasLicenseKey())
        {
            return;
        }

        var key = _credentials.GetLicenseKey();
        if (string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        var result = await ValidateOnlineAsync(config, key, cancellationToken);
        if (result.Success)
        {
            ApplyValidationSuccess(config, key, result);
        }
        else
        {
            // Clearing only the expiry keeps the stored key but makes IsLicensedOnline false until
            // a later validation succeeds.
            config.LicenseExpiresUtc = null;
            config.LicenseStatusMessage = result.Message;
            _configService.Save(config);
        }
    }

    /// <summary>
    /// Major.minor.build of the executing assembly, or "0.0.0" when it carries no version.
    /// </summary>
    private static string GetAppVersion() =>
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";
}
