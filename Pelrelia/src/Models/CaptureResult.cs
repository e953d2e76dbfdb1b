namespace Pelrelia.Models;

public sealed class CaptureResult
{
    public required byte[] PngBytes { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }
    public int CaptureLeft { get; init; }
    public int CaptureTop { get; init; }
}
