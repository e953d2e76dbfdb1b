using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Pelrelia.Theme.Controls;

/// <summary>
/// Decorative ether-glow background built around a single glow orb.
/// </summary>
public partial class EtherGlowBackground : UserControl
{
    /// <summary>
    /// Must stay public and parameterless so XAML can create this control.
    /// </summary>
    public EtherGlowBackground()
    {
        // Builds the GlowOrb ellipse declared in the XAML.
        InitializeComponent();
    }
}
