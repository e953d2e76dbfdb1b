/*
 * Holds one answer's text, which the required init makes mandatory.
 */
namespace Pelrelia.Models;

public sealed class AiResult
{
    public required string Text { get; init; }
}
