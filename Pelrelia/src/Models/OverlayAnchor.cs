/*
 * Four positions the overlay can be anchored to.
 */
namespace Pelrelia.Models;

public enum OverlayAnchor
{
    TopLeft,
    CenterLeft,
    TopRight,
    Center
}
