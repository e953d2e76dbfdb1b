namespace Pelrelia.Models;

public static class OpenAIModelOptions
{
    public const string CustomSentinel = "__custom__";

    public static IReadOnlyList<OpenAIModelOption> Presets { get; } =
    [
        new("gpt-5.1", "Best default · reasoning medium · vision"),
        new("gpt-5.2", "Flagship · latest reasoning · vision"),
        new("gpt-5.3-codex", "Code-heavy tasks · vision"),
        new("gpt-5.3-codex-spark", "Fast Codex · lower latency"),
        new("gpt-5.4", "Next-gen reasoning · vision"),
        new("gpt-5.5", "Newest (try if 5.4 unavailable)"),
        new("gpt-5-mini", "Cheaper · still GPT-5.x quality"),
        new("gpt-5-nano", "Lowest cost GPT-5"),
        new("gpt-5", "GPT-5 base (snapshot)"),
        new("gpt-5-chat-latest", "Chat alias for GPT-5"),
        new("gpt-5-codex", "Codex variant · vision"),
        new("gpt-5-pro", "Slower · highest accuracy"),
        new(CustomSentinel, "Other GPT-5 model ID (must contain \"gpt-5\")")
    ];

    public static bool IsPresetModel(string modelId) =>
        Presets.Any(p => p.Id != CustomSentinel && string.Equals(p.Id, modelId, StringComparison.OrdinalIgnoreCase));
}

public sealed record OpenAIModelOption(string Id, string Description)
{
    public string DisplayName => $"{Id} — {Description}";
}
