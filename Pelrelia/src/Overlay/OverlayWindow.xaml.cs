/*
 * Shows result text in a click-through window stretched over the whole desktop work area.
 * ApplyConfig sets the text and its styling, resizes the window, and then places TextRegionHost.
 * It uses either a custom rectangle from config or one of several anchor positions. Both placement
 * methods set the same alignment, size, margin and MaxWidth properties, so switching modes leaves
 * no layout behind from the other.
 */
using System.Windows;
using Pelrelia.Models;
using Pelrelia.Native;

namespace Pelrelia.Overlay;

public partial class OverlayWindow : Window
{
    public OverlayWindow()
    {
        InitializeComponent();
        SourceInitialized += (_, _) => WindowChromeHelper.MakeClickThrough(this, true);
    }

    public void ApplyConfig(AppConfig config, string text)
    {
        OverlayText.Text = text;
        OverlayText.FontSize = config.OverlayFontSize;
        OverlayText.Opacity = config.OverlayOpacity;
        OverlayText.Foreground = OverlayColorHelper.ToBrush(config.OverlayTextColor);
        // Must run before the region placement, because the custom region's margins are relative
        // to a window whose origin is the work area's top-left corner.
        LayoutToWorkArea();

        if (config.UseCustomTextRegion)
        {
            ApplyCustomRegion(config);
        }
        else
        {
            ApplyAnchorRegion(config);
        }
    }

    private void LayoutToWorkArea()
    {
        var work = SystemParameters.WorkArea;
        Left = work.Left;
        Top = work.Top;
        Width = work.Width;
        Height = work.Height;
    }

    private void ApplyCustomRegion(AppConfig config)
    {
        var work = SystemParameters.WorkArea;
        // Config coordinates are screen positions, converted here to window-relative ones. They
        // are clamped to leave at least 80 by 60 units of room: on a 1920-wide work area at x 0, a
        // left of 1900 becomes 1840.
        var left = Math.Clamp(config.TextRegionLeft - work.Left, 0, work.Width - 80);
        var top = Math.Clamp(config.TextRegionTop - work.Top, 0, work.Height - 60);
        // The lower bound shrinks to the room left, so Clamp never gets a minimum above its
        // maximum. With left 1840 there are 80 units of room, so the width is 80 whatever config
        // asks.
        var width = Math.Clamp(config.TextRegionWidth, Math.Min(120, work.Width - left), work.Width - left);
        var height = Math.Clamp(config.TextRegionHeight, Math.Min(80, work.Height - top), work.Height - top);

        TextRegionHost.HorizontalAlignment = HorizontalAlignment.Left;
        TextRegionHost.VerticalAlignment = VerticalAlignment.Top;
        TextRegionHost.Margin = new Thickness(left, top, 0, 0);
        TextRegionHost.Width = width;
        TextRegionHost.Height = height;
        OverlayText.HorizontalAlignment = HorizontalAlignment.Left;
        OverlayText.VerticalAlignment = VerticalAlignment.Top;
        OverlayText.TextAlignment = TextAlignment.Left;
        // In custom mode the text is limited only by the region width, not by OverlayMaxWidth.
        OverlayText.MaxWidth = double.PositiveInfinity;
    }

    private void ApplyAnchorRegion(AppConfig config)
    {
        // NaN width and height make the host size itself to its content.
        TextRegionHost.Width = double.NaN;
        TextRegionHost.Height = double.NaN;
        TextRegionHost.Margin = new Thickness(16);
        // In anchored mode the configured maximum width limits how wide the text can run.
        OverlayText.MaxWidth = config.OverlayMaxWidth;

        switch (config.OverlayPosition)
        {
            case OverlayAnchor.CenterLeft:
                TextRegionHost.HorizontalAlignment = HorizontalAlignment.Left;
                TextRegionHost.VerticalAlignment = VerticalAlignment.Center;
                OverlayText.HorizontalAlignment = HorizontalAlignment.Left;
                OverlayText.VerticalAlignment = VerticalAlignment.Center;
                OverlayText.TextAlignment = TextAlignment.Left;
                break;
            case OverlayAnchor.TopRight:
                TextRegionHost.HorizontalAlignment = HorizontalAlignment.Right;
                TextRegionHost.VerticalAlignment = VerticalAlignment.Top;
                OverlayText.HorizontalAlignment = HorizontalAlignment.Right;
                OverlayText.VerticalAlignment = VerticalAlignment.Top;
                OverlayText.TextAlignment = TextAlignment.Right;
                break;
            case OverlayAnchor.Center:
                TextRegionHost.HorizontalAlignment = HorizontalAlignment.Center;
                TextRegionHost.VerticalAlignment = VerticalAlignment.Center;
                OverlayText.HorizontalAlignment = HorizontalAlignment.Center;
                OverlayText.VerticalAlignment = VerticalAlignment.Center;
                OverlayText.TextAlignment = TextAlignment.Center;
                break;
            // Any other anchor value is placed at the top left.
            default:
                TextRegionHost.HorizontalAlignment = HorizontalAlignment.Left;
                TextRegionHost.VerticalAlignment = VerticalAlignment.Top;
                OverlayText.HorizontalAlignment = HorizontalAlignment.Left;
                OverlayText.VerticalAlignment = VerticalAlignment.Top;
                OverlayText.TextAlignment = TextAlignment.Left;
                break;
        }
    }
}
