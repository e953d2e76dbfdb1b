/*
 * Downscales PNG bytes to a maximum width while keeping the aspect ratio, and re-encodes the
 * result as PNG. An image already at or under the width is returned as the same array, unchanged.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Pelrelia.Capture;

public sealed class ImageResizeService
{
    public byte[] ResizePngIfNeeded(byte[] pngBytes, int maxWidth)
    {
        // The stream must outlive the image loaded from it, which the nested using declarations
        // ensure until the method returns.
        using var stream = new MemoryStream(pngBytes);
        using var originalImage = Image.FromStream(stream);
        if (originalImage.Width <= maxWidth)
        {
            return pngBytes;
        }

        // Example: 2000x1000 with maxWidth 1000 gives scale 0.5 and a new height of round(500) =
        // 500.
        var scale = maxWidth / (double)originalImage.Width;
        var newHeight = (int)Math.Round(originalImage.Height * scale);

        using var resized = new Bitmap(maxWidth, newHeight);
        using (var graphics = Graphics.FromImage(resized))
        {
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(originalImage, 0, 0, maxWidth, newHeight);
        }

        using var output = new MemoryStream();
        resized.Save(output, ImageFormat.Png);
        return output.ToArray();
    }
}
