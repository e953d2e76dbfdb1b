using Pelrelia.Models;

namespace Pelrelia.Core;

/// <summary>
/// Readonly record struct: compares by value, deconstructs in parameter order.
/// </summary>
public readonly record struct AppStateSnapshot(
    AppWorkflowState WorkflowState,
    IndicatorDotStatus IndicatorStatus,
    AiResult? LatestResult,
    string LastError,
    int HistoryPosition,
    int HistoryCount,
    double DisplayOverlayOpacity
);
