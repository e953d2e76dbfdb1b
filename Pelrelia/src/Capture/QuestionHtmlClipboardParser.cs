/*
 * Turns HTML copied from a question page into labelled plain text: a header line, the page title,
 * then one block per matched node. It tries question nodes first, then content containers, and
 * last the whole document's collapsed text. The ref overload of ConvertNode flattens a node's text
 * and renders sup children by raising the shared counter. The value overload builds a "問題 n" line
 * from a statement span and the choice list items.
 */
using System.Text;
using System.Text.RegularExpressions;
using App.Strings;
using HtmlAgilityPack;

namespace Pelrelia.Capture;

public static class QuestionHtmlClipboardParser
{
    /// <summary>
    /// Collapses any run of whitespace to one space; every extracted text passes through it.
    /// </summary>
    private static readonly Regex WhitespaceRegex = new("\\s+", RegexOptions.Compiled);

    public static bool LooksLikeHtml(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return false;
        }

        // Text starting with "<", or containing "<html" or "<div" anywhere, counts as HTML, so
        // plain prose that mentions such a tag is parsed too.
        return content.TrimStart().StartsWith("<", StringComparison.Ordinal)
            || content.Contains("<html", StringComparison.OrdinalIgnoreCase)
            || content.Contains("<div", StringComparison.OrdinalIgnoreCase);
    }

    public static string ToStructuredText(string html)
    {
        var document = new HtmlDocument();
        document.LoadHtml(html);

        var sb = new StringBuilder();
        sb.AppendLine("Question Sophia HTML 問題データ");
        sb.AppendLine();

        var title = document.DocumentNode.SelectSingleNode("//title")?.InnerText.Trim();
        if (!string.IsNullOrWhiteSpace(title))
        {
            title = WhitespaceRegex.Replace(title, " ");
            sb.AppendLine("[問題カテゴリ / タイトル]");
            sb.AppendLine(title);
            sb.AppendLine();
        }

        // Divs with a questionDisplay class win; the questionText- id match is used only when that
        // query finds nothing and returns null.
        var questions = document.DocumentNode.SelectNodes("//div[contains(@class,'questionDisplay')]")
            ?? document.DocumentNode.SelectNodes("//div[contains(@id,'questionText-')]");

        var number = 0;
        if (questions is { Count: > 0 })
        {
            foreach (var question in questions)
            {
                number++;
                sb.AppendLine($"--- 問題 {number} ---");
                // Passing number by ref selects the first overload, and each sup inside raises the
                // same counter. Example: if question 1 holds one sup, it is rendered as 問題 2 and
                // the next heading becomes 問題 3.
                sb.AppendLine(ConvertNode(question, ref number));
                sb.AppendLine();
            }
        }
        else
        {
            var content = document.DocumentNode.SelectNodes("//div[contains(@class,'contentOuter')]");
            if (content is { Count: > 0 })
            {
                foreach (var node in content)
                {
                    number++;
                    sb.AppendLine($"--- 本文 {number} ---");
                    // Passing number by value selects the second overload, which emits only the
                    // statement and choices.
                    sb.AppendLine(ConvertNode(node, number));
                    sb.AppendLine();
                }
            }
            else
            {
                // Neither container type matched, so the whole document text is emitted as one
                // collapsed line.
                sb.AppendLine(WhitespaceRegex.Replace(document.DocumentNode.InnerText.Trim(), " "));
            }
        }

        return sb.ToString().Trim();
    }

    private static string ConvertNode(HtmlNode node, ref int number)
    {
        var sb = new StringBuilder();
        foreach (var child in node.ChildNodes)
        {
            // A sup child is rendered through the value overload with the raised number, followed
            // by a space.
            if (child.Name.Equals("sup", StringComparison.OrdinalIgnoreCase))
            {
                number++;
                sb.Append(ConvertNode(child, number));
                sb.Append(' ');
                continue;
            }

            if (child.NodeType == HtmlNodeType.Text)
            {
                sb.Append(WhitespaceRegex.Replace(child.InnerText, " "));
                continue;
            }

            // Other elements contribute their whole inner text only when it is non-blank.
            // Whitespace-only text nodes above still add a single space.
            if (!string.IsNullOrWhiteSpace(child.InnerText))
            {
                sb.Append(WhitespaceRegex.Replace(child.InnerText, " "));
            }
        }

        // Collapses again because pieces joined above can meet with doubled spaces.
        return WhitespaceRegex.Replace(sb.ToString().Trim(), " ");
    }

    private static string ConvertNode(HtmlNode node, int number)
    {
        // Choice texts are collapsed; empty ones and those starting with "x:" in any case are
        // dropped, and no matching nodes gives an empty list.
        var choiceNodes = node.SelectNodes(".//li[contains(@class,'multipleChoice-choiceContainer')]")?.Select(ch => WhitespaceRegex.Replace(ch.InnerText.Trim(), " ")).Where(text => text.Length > 0 && !text.StartsWith("x:", StringComparison.OrdinalIgnoreCase)).ToList()
            ?? [];

        var statement = node.SelectSingleNode(".//span[contains(@class,'openendQuestion-estimateQuestionText')]")?.InnerText.Trim();
        if (string.IsNullOrWhiteSpace(statement))
        {
            statement = null;
        }
        else
        {
            statement = WhitespaceRegex.Replace(statement, " ");
        }

        // Output shape: "問題 2", then StringTable.Text168() and the statement if present, then "
        // [選択肢: A / B]" if choices exist.
        var sb = new StringBuilder($"問題 {number}");
        if (statement is not null)
        {
            sb.Append($"{StringTable.Text168()}{statement}");
        }

        if (choiceNodes.Count > 0)
        {
            sb.Append($" [選択肢: {string.Join(" / ", choiceNodes)}]");
        }

        return sb.ToString();
    }
}
