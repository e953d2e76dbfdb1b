using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Pelrelia.StandIn;
using Xunit;

namespace Pelrelia.Tests;

internal static class TestAppData
{
    /// <summary>
    /// Runs before any test touches AppDataPaths: on Linux LocalApplicationData follows
    /// XDG_DATA_HOME, so the program's data (logs, keys, config) lands in a temporary folder.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "pelrelia-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try
            {
                Directory.Delete(dir, recursive: true);
            }
            catch (IOException)
            {
                // A leftover temporary folder is harmless.
            }
        };
    }
}

/// <summary>
/// Starts the stand-in on a free loopback port and points both server variables at it. The tests
/// that use it share one collection, so they never run while another one has a variable swapped.
/// </summary>
public sealed class StandInFixture : IDisposable
{
    public const string OpenAiVariable = "PELRELIA_OPENAI_BASE_URL";
    public const string LicenceVariable = "PELRELIA_LICENSE_SERVER_URL";

    private readonly StandInServer _server = StandInServer.Start(LoopbackUrl(FreePort()));

    public StandInFixture()
    {
        Environment.SetEnvironmentVariable(OpenAiVariable, _server.Prefix);
        Environment.SetEnvironmentVariable(LicenceVariable, _server.Prefix);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(OpenAiVariable, null);
        Environment.SetEnvironmentVariable(LicenceVariable, null);
        _server.Dispose();
    }

    public static string LoopbackUrl(int port) => $"http://127.0.0.1:{port}/";

    /// <summary>A port nothing listens on once this returns.</summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static async Task WithVariableAsync(string name, string value, Func<Task> body)
    {
        var previous = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
        try
        {
            await body();
        }
        finally
        {
            Environment.SetEnvironmentVariable(name, previous);
        }
    }
}

[CollectionDefinition(Name)]
public sealed class StandInCollection : ICollectionFixture<StandInFixture>
{
    public const string Name = "Stand-in server";
}
