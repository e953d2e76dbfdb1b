/*
 * Workflow stages that AppState reports and the coordinator sets.
 */
namespace Pelrelia.Models;

public enum AppWorkflowState
{
    Idle,
    Capturing,
    Processing,
    ResultReady,
    OverlayVisible,
    Error
}
