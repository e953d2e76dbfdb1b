/*
 * Hosts the status-dot legend and colours its processing and viewing sample dots in code, using
 * the shared indicator brushes.
 */
using System.Windows.Controls;
using Pelrelia.Models;

namespace Pelrelia.Windows;

public partial class StatusDotLegendPanel : UserControl
{
    public StatusDotLegendPanel()
    {
        InitializeComponent();
        ProcessingSample.Fill = IndicatorDotColors.Brush(IndicatorDotColors.OrangeProcessing);
        ViewingSample.Fill = IndicatorDotColors.Brush(IndicatorDotColors.CyanViewing);
    }
}
