/*
 * Supplies the logo bitmaps used by the tray and other windows, and always returns an image.
 * TrayIcon loads once and keeps the result in a static field, while RoundedLogo decodes again on
 * every call. Each load walks CandidateUris in order: the application pack resource, then the file
 * at its relative path under the output directory, then the bare file name in that directory. The
 * first candidate that decodes is used. If none decode, a generated solid indigo square is
 * returned. Loaded images are frozen so they can be shared across threads.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Pelrelia.Tray;

/// <summary>Loads bundled Pelrelia logos (pack URI preferred, then side-by-side output path).</summary>
internal static class BrandAssets
{
    public const string RoundedLogoPackPath = "Assets/rounded-logo.png";
    public const string TrayLogoPackPath = "Assets/rounded-logo-tray.png";
    /// <summary>
    /// Null until TrayIcon is first read. After that it holds that image for the life of the
    /// process.
    /// </summary>
    private static BitmapImage? _trayIcon;

    public static BitmapImage TrayIcon => _trayIcon ??= LoadTrayIcon();

    public static BitmapImage RoundedLogo(int decodePixelWidth = 96)
        => LoadBest(RoundedLogoPackPath, decodePixelWidth);

    private static BitmapImage LoadTrayIcon()
    {
        // The dedicated tray asset is tried first at 32 px. If none of its locations decode, the
        // rounded logo, or its generated fallback, is used at the same width.
        if (TryLoad(TrayLogoPackPath, 32, out var tray))
            return tray!;
        return LoadBest(RoundedLogoPackPath, 32);
    }

    private static BitmapImage LoadBest(string relativePath, int decodePixelWidth)
    {
        if (TryLoad(relativePath, decodePixelWidth, out var image))
            return image!;
        return CreateFallback(decodePixelWidth);
    }

    private static bool TryLoad(string relativePath, int decodePixelWidth, out BitmapImage? image)
    {
        image = null;
        // The first candidate that decodes wins. Any exception, whether from a missing resource, a
        // missing file or a bad image, moves on to the next candidate.
        foreach (var uri in CandidateUris(relativePath))
        {
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = uri;
                bitmap.DecodePixelWidth = decodePixelWidth;
                // OnLoad decodes the whole image inside EndInit, so a failure throws within this
                // try and the file is not held open afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                bitmap.Freeze();
                image = bitmap;
                return true;
            }
            catch
            {
                // Try next candidate URI.
            }
        }

        return false;
    }

    /// <summary>
    /// Yields lazily, so later URIs are only built when the earlier ones fail to load.
    /// </summary>
    private static IEnumerable<Uri> CandidateUris(string relativePath)
    {
        yield return new Uri($"pack://application:,,,/{relativePath}", UriKind.Absolute);

        var baseDir = AppContext.BaseDirectory;
        yield return new Uri(Path.GetFullPath(Path.Combine(baseDir, relativePath)), UriKind.Absolute);

        // The third candidate drops the folder part. For example, "Assets/rounded-logo.png"
        // becomes "rounded-logo.png" next to the executable.
        var fileName = Path.GetFileName(relativePath);
        if (!string.IsNullOrEmpty(fileName))
            yield return new Uri(Path.GetFullPath(Path.Combine(baseDir, fileName)), UriKind.Absolute);
    }

    private static BitmapImage CreateFallback(int decodePixelWidth)
    {
        // The side is at least 16 px. For example, a requested width of 32 gives a 32×32 image,
        // which needs 32*32*4 = 4096 bytes.
        var size = Math.Max(16, decodePixelWidth);
        var pixels = new byte[size * size * 4];
        var indigo = System.Windows.Media.Color.FromRgb(0x49, 0x54, 0xb9);

        for (var i = 0; i < size * size; i++)
        {
            var offset = i * 4;
            // Bytes go in blue, green, red, alpha order to match the Bgra32 format used below.
            // Alpha 255 makes every pixel opaque.
            pixels[offset + 0] = indigo.B;
            pixels[offset + 1] = indigo.G;
            pixels[offset + 2] = indigo.R;
            pixels[offset + 3] = 255;
        }

        var writeable = new WriteableBitmap(
            size,
            size,
            96,
            96,
            System.Windows.Media.PixelFormats.Bgra32,
            null);
        writeable.WritePixels(new Int32Rect(0, 0, size, size), pixels, size * 4, 0);

        // The bitmap is round-tripped through PNG so the result is a BitmapImage like the loaded
        // assets. OnLoad reads the stream fully in EndInit, before the stream is disposed at the
        // end of the method.
        using var stream = new MemoryStream();
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(writeable));
        encoder.Save(stream);
        stream.Position = 0;

        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.StreamSource = stream;
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
    }
}
