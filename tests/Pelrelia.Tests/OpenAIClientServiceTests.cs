/*
 * Runs OpenAIClientService against StandInServer, whose answer text describes the request it
 * received. The tests cover a screenshot request, the connection test with a good and a blank key,
 * a reply with no text, and a timeout. The collection keeps them in sequence with other tests that
 * redirect the endpoint variables.
 */
using System.Net;
using System.Net.Sockets;
using Pelrelia.Models;
using Pelrelia.OpenAI;
using Pelrelia.StandIn;
using Xunit;

namespace Pelrelia.Tests;

[Collection(StandInCollection.Name)]
public sealed class OpenAIClientServiceTests
{
    // A complete 1x1 PNG (70 bytes).
    private static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

    private readonly OpenAIClientService _service = new();

    [Fact]
    public async Task Screenshot_IsSentAsOneImageWithTheAnalysisPrompts()
    {
        // The expected text is built from the prompt lengths, so the test follows prompt changes;
        // 70 bytes is the Png array above.
        var result = await _service.AnalyzeScreenshotAsync("sk-test", Png, new AppConfig { ModelName = "gpt-5" });

        Assert.Equal(
            $"model gpt-5: {DefaultPrompts.Analysis.Length} characters of instructions, " +
            $"{DefaultPrompts.UserMessage.Length} characters of text, 1 image(s) of 70 bytes",
            result.Text);
    }

    [Fact]
    public async Task TestConnection_ReturnsWhenTheKeyIsAccepted()
    {
        // Passes by returning without an exception.
        await _service.TestConnectionAsync("sk-test", new AppConfig());
    }

    [Fact]
    public async Task TestConnection_BlankKey_ThrowsWithStatusAndApiMessage()
    {
        // The blank key is sent as given, and the 401 status and API message both appear in the
        // exception text.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => _service.TestConnectionAsync("  ", new AppConfig()));

        Assert.Contains("HTTP 401", ex.Message);
        Assert.Contains(StandInServer.MissingKeyMessage, ex.Message);
    }

    [Fact]
    public async Task ReplyWithoutText_ThrowsSayingSo()
    {
        // Too few tokens for the stand-in's answer: it replies "incomplete" with no output_text.
        var config = new AppConfig { MaxOutputTokens = 16 };

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(
            () => _service.AnalyzeClipboardTextAsync("sk-test", "Frage 1", config));

        // The message names both the response status and the reason it was incomplete.
        Assert.Contains("no answer text (status incomplete, reason max_output_tokens)", ex.Message);
    }

    [Fact]
    public async Task SilentServer_TimesOutAfterTheConfiguredSeconds()
    {
        // Connections are queued by the OS but never answered.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the OS pick a free port.
        silent.Start();
        try
        {
            var url = StandInFixture.LoopbackUrl(((IPEndPoint)silent.LocalEndpoint).Port);
            // The OpenAI variable points at the silent listener only while this call runs.
            var ex = await Assert.ThrowsAsync<TimeoutException>(() => StandInFixture.WithVariableAsync(
                StandInFixture.OpenAiVariable,
                url,
                () => _service.TestConnectionAsync("sk-test", new AppConfig { ApiTimeoutSeconds = 1 })));

            // The configured one-second timeout is quoted in the message.
            Assert.Equal("The OpenAI API did not answer within 1 seconds.", ex.Message);
        }
        finally
        {
            // Stopped in finally, so the port is released even when an assertion fails.
            silent.Stop();
        }
    }
}
