using Pelrelia.Capture;
using Pelrelia.Models;
using Pelrelia.OpenAI;
using Xunit;

namespace Pelrelia.Tests;

public sealed class QuestionHtmlClipboardParserTests
{
    private const string Header = "Question Sophia HTML 問題データ\n\n";

    [Theory]
    // questionDisplay blocks, with the title section; element text and whitespace runs collapse.
    [InlineData(
        "<html><head><title> Quiz \n  Kapitel 3 </title></head><body><div class=\"questionDisplay\">1. What is   2+2?</div>" +
        "<div class=\"questionDisplay\"><p>Capital of <b>France</b>?</p>\n</div></body></html>",
        Header + "[問題カテゴリ / タイトル]\nQuiz Kapitel 3\n\n--- 問題 1 ---\n1. What is 2+2?\n\n--- 問題 2 ---\nCapital of France?")]
    // A sup child takes the next number and lists its choices, skipping blank and "x:" ones.
    [InlineData(
        "<div class=\"questionDisplay\">Pick one: <sup><span class=\"openendQuestion-estimateQuestionText\"> Best   fruit? </span><ul>" +
        "<li class=\"multipleChoice-choiceContainer\"> Red  apple </li><li class=\"multipleChoice-choiceContainer\">X: wrong</li>" +
        "<li class=\"multipleChoice-choiceContainer\"> </li><li class=\"multipleChoice-choiceContainer\">Pear</li></ul></sup></div>" +
        "<div class=\"questionDisplay\">Next</div>",
        Header + "--- 問題 1 ---\nPick one: 問題 2: Best fruit? [選択肢: Red apple / Pear]\n\n--- 問題 3 ---\nNext")]
    // Without questionDisplay classes, questionText- ids are the blocks.
    [InlineData(
        "<div id=\"questionText-7\">Which year?</div>",
        Header + "--- 問題 1 ---\nWhich year?")]
    // Neither selector matches: contentOuter blocks give their statement, here without choices.
    [InlineData(
        "<div class=\"contentOuter\"><span class=\"openendQuestion-estimateQuestionText\">Name the river.</span></div>",
        Header + "--- 本文 1 ---\n問題 1: Name the river.")]
    // Plain text: all of it on one line.
    [InlineData("Just   some\n  copied text", Header + "Just some copied text")]
    public void ToStructuredText_ConvertsEachLayout(string input, string expected)
    {
        Assert.Equal(expected, QuestionHtmlClipboardParser.ToStructuredText(input).ReplaceLineEndings("\n"));
    }
}

[Collection(StandInCollection.Name)]
public sealed class ClipboardJobTests
{
    [Fact]
    public async Task ClipboardHtml_IsParsedAndAnsweredThroughTheApi()
    {
        var html = "<title>Quiz</title><div class=\"questionDisplay\">1. Wie viel ist 2+2?</div>";
        var text = QuestionHtmlClipboardParser.ToStructuredText(html);

        var result = await new OpenAIClientService().AnalyzeClipboardTextAsync("sk-test", text, new AppConfig());

        var sent = DefaultPrompts.ClipboardUserMessage + text;
        Assert.Equal(
            $"model gpt-5-mini: {DefaultPrompts.ClipboardAnalysis.Length} characters of instructions, " +
            $"{sent.Length} characters of text, 0 image(s) of 0 bytes",
            result.Text);
    }
}
