using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Pelrelia.Theme.Controls;

/// <summary>
/// Hue/saturation colour wheel with a swatch and a hex box. The chosen colour is exposed as "#RRGGBB".
/// </summary>
public partial class ColorWheelPicker : UserControl
{
    private const int WheelSize = 160;

    private string _selectedHex = "#FFFFFF";

    /// <summary>
    /// Must stay public and parameterless so XAML can create this control.
    /// </summary>
    public ColorWheelPicker()
    {
        InitializeComponent();
        WheelImage.Source = CreateWheel();
        ShowSelection();
    }

    /// <summary>
    /// Current colour as "#RRGGBB". A valid value is kept exactly as given; an invalid one is ignored.
    /// </summary>
    public string SelectedHex
    {
        get => _selectedHex;
        set
        {
            if (TryParseHex(value, out _))
            {
                _selectedHex = value;
                ShowSelection();
            }
        }
    }

    private void OnWheelMouseDown(object sender, MouseButtonEventArgs e)
    {
        WheelImage.CaptureMouse();
        PickAt(e.GetPosition(WheelImage));
        e.Handled = true;
    }

    private void OnWheelMouseMove(object sender, MouseEventArgs e)
    {
        if (WheelImage.IsMouseCaptured)
        {
            PickAt(e.GetPosition(WheelImage));
        }
    }

    private void OnWheelMouseUp(object sender, MouseButtonEventArgs e)
    {
        WheelImage.ReleaseMouseCapture();
    }

    private void OnHexKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            CommitHexBox();
            e.Handled = true;
        }
    }

    private void OnHexLostFocus(object sender, RoutedEventArgs e)
    {
        CommitHexBox();
    }

    /// <summary>
    /// Takes the typed hex when it parses; otherwise puts the current value back into the box.
    /// </summary>
    private void CommitHexBox()
    {
        var text = HexBox.Text.Trim();
        if (text != _selectedHex && TryParseHex(text, out var color))
        {
            _selectedHex = ToHex(color);
        }

        ShowSelection();
    }

    /// <summary>
    /// Picks the colour under a point on the image; points outside the circle snap to its edge.
    /// </summary>
    private void PickAt(Point position)
    {
        if (WheelImage.ActualWidth <= 0 || WheelImage.ActualHeight <= 0)
        {
            return;
        }

        var radius = WheelSize / 2.0;
        var dx = position.X * WheelSize / WheelImage.ActualWidth - radius;
        var dy = position.Y * WheelSize / WheelImage.ActualHeight - radius;
        var distance = Math.Sqrt(dx * dx + dy * dy);
        var saturation = Math.Min(distance / radius, 1.0);
        _selectedHex = ToHex(ColorAt(dx, dy, saturation));
        ShowSelection();
    }

    private void ShowSelection()
    {
        TryParseHex(_selectedHex, out var color);
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        Swatch.Background = brush;
        HexBox.Text = _selectedHex;
    }

    /// <summary>
    /// Draws the wheel once: angle is hue, distance from the centre is saturation, brightness is full.
    /// </summary>
    private static BitmapSource CreateWheel()
    {
        var radius = WheelSize / 2.0;
        var pixels = new byte[WheelSize * WheelSize * 4];
        for (var y = 0; y < WheelSize; y++)
        {
            for (var x = 0; x < WheelSize; x++)
            {
                var dx = x + 0.5 - radius;
                var dy = y + 0.5 - radius;
                var distance = Math.Sqrt(dx * dx + dy * dy);
                if (distance > radius)
                {
                    continue;
                }

                var color = ColorAt(dx, dy, distance / radius);
                var i = (y * WheelSize + x) * 4;
                pixels[i] = color.B;
                pixels[i + 1] = color.G;
                pixels[i + 2] = color.R;
                pixels[i + 3] = 255;
            }
        }

        var bitmap = BitmapSource.Create(WheelSize, WheelSize, 96, 96, PixelFormats.Bgra32, null, pixels, WheelSize * 4);
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// HSV to RGB with full value; the hue comes from the angle of (dx, dy) around the centre.
    /// </summary>
    private static Color ColorAt(double dx, double dy, double saturation)
    {
        var hue = (Math.Atan2(-dy, dx) * 180 / Math.PI + 360) % 360;
        var sector = hue / 60;
        var x = saturation * (1 - Math.Abs(sector % 2 - 1));
        var (r, g, b) = (int)sector switch
        {
            0 => (saturation, x, 0.0),
            1 => (x, saturation, 0.0),
            2 => (0.0, saturation, x),
            3 => (0.0, x, saturation),
            4 => (x, 0.0, saturation),
            _ => (saturation, 0.0, x),
        };
        var m = 1 - saturation;
        return Color.FromRgb(ToByte(r + m), ToByte(g + m), ToByte(b + m));
    }

    private static byte ToByte(double value) => (byte)Math.Round(Math.Clamp(value, 0, 1) * 255);

    private static string ToHex(Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>
    /// Accepts any WPF colour string, such as "#RRGGBB", "#80FFFFFF" or "Red".
    /// </summary>
    private static bool TryParseHex(string? text, out Color color)
    {
        color = Colors.White;
        try
        {
            color = (Color)ColorConverter.ConvertFromString(text!)!;
            return true;
        }
        catch
        {
            return false;
        }
    }
}
