/*
 * Calls LicenseService.ValidateOnlineAsync for a key the StandInServer refuses, a blank key and an
 * unreachable server. The shared collection keeps these tests from running alongside others that
 * change the same environment variables.
 */
using Pelrelia.Core;
using Pelrelia.Licensing;
using Pelrelia.Models;
using Pelrelia.StandIn;
using Xunit;

namespace Pelrelia.Tests;

[Collection(StandInCollection.Name)]
public sealed class LicenseServiceTests
{
    private readonly LicenseService _service = new(new SecureCredentialService(), new ConfigService(), new Logger());

    [Fact]
    public async Task Validate_RefusedKey_FailsWithTheServerMessage()
    {
        // A key with spaces around it still reaches the server, and the server's refusal text
        // comes back unchanged.
        var result = await _service.ValidateOnlineAsync(new AppConfig(), " PEL-1234 ");

        Assert.False(result.Success);
        Assert.Equal(StandInServer.LicenceRefusal, result.Message);
    }

    [Fact]
    public async Task Validate_BlankKey_FailsBeforeAnyRequest()
    {
        // A whitespace-only key is refused locally, before any request is sent.
        var result = await _service.ValidateOnlineAsync(new AppConfig(), "   ");

        Assert.False(result.Success);
        Assert.Equal("Clé de licence vide.", result.Message);
    }

    [Fact]
    public async Task Validate_UnreachableServer_FailsWithConnectionMessage()
    {
        LicenseValidationResult? result = null;
        // Points the licence variable at a free loopback port with no listener, for this call
        // only.
        await StandInFixture.WithVariableAsync(
            StandInFixture.LicenceVariable,
            StandInFixture.LoopbackUrl(StandInFixture.FreePort()),
            async () => result = await _service.ValidateOnlineAsync(new AppConfig(), "PEL-1234"));

        Assert.False(result!.Success);
        Assert.StartsWith("Impossible de joindre le serveur de licence", result.Message);
    }
}
