/*
 * Keeps overlay opacity between 0.05 and 0.50 in 0.05 steps and converts it to a whole percent, so
 * 0.35 gives 35.
 */
namespace Pelrelia.Models;

public static class OverlayOpacitySettings
{
    public const double Min = 0.05;
    public const double Max = 0.50;
    public const double Step = 0.05;

    public static double Clamp(double value) => Math.Clamp(value, Min, Max);

    public static int ToPercent(double opacity) => (int)Math.Round(opacity * 100);
}
