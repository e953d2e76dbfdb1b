/*
 * The four screen corners, as choices for placing the indicator.
 */
namespace Pelrelia.Models;

public enum IndicatorCorner
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
