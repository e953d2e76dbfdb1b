/*
 * Screen areas a capture can cover, from the whole desktop to a custom region.
 */
namespace Pelrelia.Models;

public enum CaptureScope
{
    FullDesktop,
    ActiveMonitor,
    CustomRegion
}
