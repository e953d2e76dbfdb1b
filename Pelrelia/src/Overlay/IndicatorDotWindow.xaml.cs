/*
 * Shows a small click-through window in a corner of the desktop work area holding a coloured dot
 * that signals the app's workflow status. ApplyStatus is the single entry point: it records the
 * status, sizes the dot (plus a ring for Viewing), stops any blink, picks a colour, places the
 * window and shows it. For Processing and Viewing it also starts a DispatcherTimer. Each tick
 * reads the shared _currentStatus and _blinkBright fields to swap between a bright and a dim
 * shade.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Pelrelia.Models;
using Pelrelia.Native;

namespace Pelrelia.Overlay;

public partial class IndicatorDotWindow : Window
{
    /// <summary>
    /// Started only for Processing (450 ms) and Viewing (900 ms); ApplyStatus resets the interval
    /// each time it starts the timer.
    /// </summary>
    private readonly DispatcherTimer _blinkTimer;
    /// <summary>
    /// Read on every tick to choose which colour pair to alternate between.
    /// </summary>
    private IndicatorDotStatus _currentStatus = IndicatorDotStatus.Hidden;
    /// <summary>
    /// Flipped before each repaint, so the first tick after a start, which sets this true, draws
    /// the dim shade.
    /// </summary>
    private bool _blinkBright = true;

    public IndicatorDotWindow()
    {
        InitializeComponent();
        // Click-through is set on SourceInitialized, the first point at which the window has a
        // native handle.
        SourceInitialized += (_, _) => WindowChromeHelper.MakeClickThrough(this, true);
        _blinkTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(450)
        };
        _blinkTimer.Tick += OnBlinkTick;
    }

    /// <summary>
    /// For any status other than Processing or Viewing a tick still flips the flag but leaves the
    /// fill as it is.
    /// </summary>
    private void OnBlinkTick(object? sender, EventArgs e)
    {
        _blinkBright = !_blinkBright;
        switch (_currentStatus)
        {
            case IndicatorDotStatus.Processing:
                Dot.Fill = new SolidColorBrush(_blinkBright
                    ? IndicatorDotColors.OrangeProcessing
                    : IndicatorDotColors.OrangeProcessingDim);
                break;
            case IndicatorDotStatus.Viewing:
                Dot.Fill = new SolidColorBrush(_blinkBright
                    ? IndicatorDotColors.CyanViewing
                    : IndicatorDotColors.CyanViewingDim);
                break;
        }
    }

    public void ApplyStatus(IndicatorDotStatus status, AppConfig config)
    {
        _currentStatus = status;
        if (status == IndicatorDotStatus.Hidden)
        {
            StopAnimation();
            Hide();
            return;
        }

        // Must run before PositionDot, which reads Dot.Width and Ring.Visibility to size and place
        // the window.
        ApplyDotSize(status, config);

        // Also resets _blinkBright, so a repeated call with the same blinking status restarts the
        // blink from the bright shade.
        StopAnimation();

        switch (status)
        {
            case IndicatorDotStatus.CaptureJustMade:
                Dot.Fill = IndicatorDotColors.Brush(IndicatorDotColors.RedCapture);
                break;
            case IndicatorDotStatus.Processing:
                Dot.Fill = IndicatorDotColors.Brush(IndicatorDotColors.OrangeProcessing);
                _blinkBright = true;
                _blinkTimer.Interval = TimeSpan.FromMilliseconds(450);
                _blinkTimer.Start();
                break;
            case IndicatorDotStatus.Ready:
                Dot.Fill = IndicatorDotColors.Brush(IndicatorDotColors.GreenReady);
                break;
            case IndicatorDotStatus.Viewing:
                Dot.Fill = IndicatorDotColors.Brush(IndicatorDotColors.CyanViewing);
                Ring.Stroke = IndicatorDotColors.Brush(IndicatorDotColors.ViewingRing);
                _blinkBright = true;
                _blinkTimer.Interval = TimeSpan.FromMilliseconds(900);
                _blinkTimer.Start();
                break;
            case IndicatorDotStatus.Error:
                Dot.Fill = IndicatorDotColors.Brush(IndicatorDotColors.RedError);
                break;
        }

        PositionDot(config.IndicatorCorner);

        Show();
    }

    private void ApplyDotSize(IndicatorDotStatus status, AppConfig config)
    {
        // CaptureJustMade uses a smaller dot with a floor of 6: a base of 12 gives 7.8, and a base
        // of 8 gives 5.2, which is raised to 6.
        var baseSize = config.IndicatorDotSize;
        var dotSize = status == IndicatorDotStatus.CaptureJustMade
            ? Math.Max(6, baseSize * 0.65)
            : baseSize;
        Dot.Width = dotSize;
        Dot.Height = dotSize;
        Dot.Opacity = 1;

        Ring.Visibility = status == IndicatorDotStatus.Viewing ? Visibility.Visible : Visibility.Collapsed;
        if (status == IndicatorDotStatus.Viewing)
        {
            // The ring extends 2 units past the dot on each side, so a 12 dot gets a 16 ring.
            var ringSize = dotSize + 4;
            Ring.Width = ringSize;
            Ring.Height = ringSize;
        }
    }

    private void StopAnimation()
    {
        _blinkTimer.Stop();
        _blinkBright = true;
    }

    private void PositionDot(IndicatorCorner corner)
    {
        var work = SystemParameters.WorkArea;
        var margin = 16.0;
        // The window is sized to the ring when it is shown and to the dot otherwise, so a 12 dot
        // with its ring gives a 16 by 16 window.
        var extent = Math.Max(Dot.Width, Ring.Visibility == Visibility.Visible ? Ring.Width : Dot.Width);
        Width = extent;
        Height = extent;
        // Any corner value other than the three named ones is placed at the bottom right, 16 units
        // in from both edges.
        var (left, top) = corner switch
        {
            IndicatorCorner.TopLeft => (work.Left + margin, work.Top + margin),
            IndicatorCorner.TopRight => (work.Right - extent - margin, work.Top + margin),
            IndicatorCorner.BottomLeft => (work.Left + margin, work.Bottom - extent - margin),
            _ => (work.Right - extent - margin, work.Bottom - extent - margin)
        };
        Left = left;
        Top = top;
    }

    protected override void OnClosed(EventArgs e)
    {
        // Stops the timer so no tick repaints the dot after the window has closed.
        StopAnimation();
        base.OnClosed(e);
    }
}
