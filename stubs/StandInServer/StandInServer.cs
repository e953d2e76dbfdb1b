// StandInServer: a loopback stand-in for the OpenAI Responses API and the Pelrelia licence server,
// for trying and testing the program where neither can be reached. It is not a model: its answer
// only describes the request it received. Start it with
//     dotnet run --project stubs/StandInServer [http://127.0.0.1:5199/]
// and point the program at it with PELRELIA_OPENAI_BASE_URL and PELRELIA_LICENSE_SERVER_URL.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Pelrelia.StandIn;

public static class Program
{
    public const string DefaultPrefix = "http://127.0.0.1:5199/";

    public static void Main(string[] args)
    {
        using var server = StandInServer.Start(args.Length > 0 ? args[0] : DefaultPrefix);
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.Set();
        };
        Console.WriteLine($"Stand-in listening on {server.Prefix} (POST v1/responses, POST api/validate). Ctrl+C stops it.");
        stop.Wait();
    }
}

public sealed class StandInServer : IDisposable
{
    public const string MissingKeyMessage =
        "No API key provided. Send it in an Authorization header as 'Bearer YOUR_KEY'.";

    public const string LicenceRefusal = "Stand-in licence server: every licence key is refused.";

    private readonly HttpListener _listener = new();

    private StandInServer(string prefix)
    {
        Prefix = prefix.EndsWith('/') ? prefix : prefix + "/";
        _listener.Prefixes.Add(Prefix);
    }

    public string Prefix { get; }

    /// <summary>Starts listening on the prefix (for example http://127.0.0.1:5199/) and serves in the background.</summary>
    public static StandInServer Start(string prefix)
    {
        var server = new StandInServer(prefix);
        server._listener.Start();
        _ = server.ServeAsync();
        return server;
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            _ = Task.Run(() => HandleAsync(context));
        }
    }

    private static async Task HandleAsync(HttpListenerContext context)
    {
        var request = context.Request;
        int status;
        JsonObject reply;
        try
        {
            (status, reply) = (request.HttpMethod, request.Url?.AbsolutePath.TrimEnd('/')) switch
            {
                ("POST", "/v1/responses") => Respond(request.Headers["Authorization"], await ReadBodyAsync(request)),
                ("POST", "/api/validate") => (200, new JsonObject { ["valid"] = false, ["message"] = LicenceRefusal }),
                _ => (404, Error($"No stand-in route for {request.HttpMethod} {request.Url?.AbsolutePath}."))
            };
        }
        catch (Exception ex)
        {
            // A malformed request (wrong JSON shape, bad base64) gets an answer rather than a hang.
            (status, reply) = (400, Error("The stand-in could not read the request: " + ex.Message));
        }

        var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    private static async Task<string> ReadBodyAsync(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        return await reader.ReadToEndAsync();
    }

    /// <summary>
    /// The Responses stand-in: 401 without a bearer key, else an answer describing the request.
    /// An answer longer than max_output_tokens allows (about 4 characters a token) comes back
    /// incomplete, without text, as a real model's does.
    /// </summary>
    private static (int, JsonObject) Respond(string? authorization, string body)
    {
        var key = authorization is { } a && a.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? a[7..].Trim() : "";
        if (key.Length == 0)
        {
            return (401, Error(MissingKeyMessage));
        }

        var root = JsonNode.Parse(body);
        var model = (string?)root?["model"] ?? "";
        var maxTokens = (int?)root?["max_output_tokens"] ?? int.MaxValue;
        var instructions = ((string?)root?["instructions"] ?? "").Length;
        int textChars = 0, images = 0, imageBytes = 0;
        foreach (var part in (root?["input"] as JsonArray ?? []).SelectMany(m => m?["content"] as JsonArray ?? []))
        {
            switch ((string?)part?["type"])
            {
                case "input_text":
                    textChars += ((string?)part?["text"] ?? "").Length;
                    break;
                case "input_image":
                    images++;
                    var url = (string?)part?["image_url"] ?? "";
                    imageBytes += url.StartsWith("data:") ? Convert.FromBase64String(url[(url.IndexOf(',') + 1)..]).Length : 0;
                    break;
            }
        }

        var text = $"model {model}: {instructions} characters of instructions, {textChars} characters of text, " +
                   $"{images} image(s) of {imageBytes} bytes";
        if (text.Length > maxTokens * 4L)
        {
            return (200, new JsonObject
            {
                ["status"] = "incomplete",
                ["incomplete_details"] = new JsonObject { ["reason"] = "max_output_tokens" },
                ["output"] = new JsonArray(new JsonObject { ["type"] = "reasoning", ["summary"] = new JsonArray() })
            });
        }

        var content = new JsonObject { ["type"] = "output_text", ["text"] = text };
        return (200, new JsonObject
        {
            ["status"] = "completed",
            ["output"] = new JsonArray(new JsonObject { ["type"] = "message", ["content"] = new JsonArray(content) })
        });
    }

    private static JsonObject Error(string message) => new() { ["error"] = new JsonObject { ["message"] = message } };
}
