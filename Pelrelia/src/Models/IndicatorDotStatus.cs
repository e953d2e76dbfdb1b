/*
 * Indicator dot states; per the tests, Ready marks a new answer and Hidden a cleared history.
 */
namespace Pelrelia.Models;

public enum IndicatorDotStatus
{
    Hidden,
    CaptureJustMade,
    Processing,
    Ready,
    Viewing,
    Error
}
