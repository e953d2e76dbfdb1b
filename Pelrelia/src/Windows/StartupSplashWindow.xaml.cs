/*
 * Defines a WPF window whose constructor only loads its XAML-declared content.
 */
using System.Windows;

namespace Pelrelia.Windows;

public partial class StartupSplashWindow : Window
{
    public StartupSplashWindow()
    {
        InitializeComponent();
    }
}
