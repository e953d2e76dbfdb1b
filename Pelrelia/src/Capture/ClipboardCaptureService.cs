/*
 * Reads clipboard text on the WPF UI thread and, when it looks like HTML, converts it to
 * structured text. It then caps the length. An empty or whitespace-only clipboard yields a result
 * with Success false and a message rather than an exception.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Pelrelia.Capture;

public sealed class ClipboardCaptureService
{
    public const int DefaultMaxCharacters = 48000;

    public async Task<ClipboardCaptureResult> ReadTextAsync(int maxCharacters = DefaultMaxCharacters)
    {
        // Clipboard access is dispatched to the thread of Application.Current, so a running
        // application instance is required.
        var rawText = await Application.Current.Dispatcher.InvokeAsync(ReadClipboardText);
        if (string.IsNullOrWhiteSpace(rawText))
        {
            return new ClipboardCaptureResult
            {
                Success = false,
                ErrorMessage = "クリップボードにコピー済みの文章がありません。"
            };
        }

        // The trimmed text is what is tested for HTML and, if it is not HTML, returned as is.
        rawText = rawText.Trim();
        var looksLikeHtml = QuestionHtmlClipboardParser.LooksLikeHtml(rawText);
        var text = looksLikeHtml
            ? QuestionHtmlClipboardParser.ToStructuredText(rawText)
            : rawText;

        var truncated = false;
        // With the default 48000, a 50000-character text keeps its first 48000 characters plus two
        // line breaks and the notice. Text and CharacterCount therefore exceed the limit by that
        // suffix.
        if (text.Length > maxCharacters)
        {
            text = text[..maxCharacters] + $"{Environment.NewLine}{Environment.NewLine}[文章が長すぎるため途中で切りました]";
            truncated = true;
        }

        return new ClipboardCaptureResult
        {
            Success = true,
            Text = text,
            CharacterCount = text.Length,
            Truncated = truncated,
            WasHtmlParsed = looksLikeHtml
        };
    }

    private static string? ReadClipboardText()
    {
        if (!System.Windows.Clipboard.ContainsText())
        {
            return null;
        }

        // Unicode text is requested first; the plain text format is tried only if that call yields
        // null.
        return System.Windows.Clipboard.GetText(TextDataFormat.UnicodeText)
            ?? System.Windows.Clipboard.GetText(TextDataFormat.Text);
    }
}

public sealed class ClipboardCaptureResult
{
    public bool Success { get; init; }
    public string? Text { get; init; }
    public int CharacterCount { get; init; }
    public bool Truncated { get; init; }
    public bool WasHtmlParsed { get; init; }
    public string? ErrorMessage { get; init; }
}
