using System.Windows.Media;

namespace Pelrelia.Models;

public static class IndicatorDotColors
{
    public static readonly Color GreenReady = Color.FromRgb(34, 197, 94);

    public static readonly Color CyanViewing = Color.FromRgb(34, 211, 238);

    public static readonly Color CyanViewingDim = Color.FromRgb(14, 116, 144);

    public static readonly Color OrangeProcessing = Color.FromRgb(255, 140, 0);

    public static readonly Color OrangeProcessingDim = Color.FromRgb(180, 90, 0);

    public static readonly Color RedCapture = Color.FromRgb(239, 68, 68);

    public static readonly Color RedError = Color.FromRgb(220, 38, 38);

    public static readonly Color ViewingRing = Color.FromRgb(224, 242, 254);

    public static Brush Brush(Color color) => new SolidColorBrush(color);
}
