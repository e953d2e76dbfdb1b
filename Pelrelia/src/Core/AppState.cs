using Pelrelia.Models;

namespace Pelrelia.Core;

/// <summary>
/// Readonly record struct: compares by value, deconstructs in parameter order.
/// </summary>
public readonly record struct AppStateSnapshot(
    AppWorkflowState WorkflowState,
    IndicatorDotStatus IndicatorStatus,
    AiResult? LatestResult,
    string? LastError,
    int HistoryPosition,
    int HistoryCount,
    double DisplayOverlayOpacity
);

/// <summary>
/// The workflow, the indicator dot and the history of answers. Every change raises Changed once.
/// </summary>
public sealed class AppState
{
    private readonly List<AiResult> _history = new();
    private int _current = -1;
    private AppWorkflowState _workflow = AppWorkflowState.Idle;
    private IndicatorDotStatus _indicator = IndicatorDotStatus.Hidden;
    private string? _lastError;
    private double _displayOverlayOpacity;

    public event Action? Changed;

    /// <summary>
    /// HistoryPosition is 1-based and 0 while the history is empty.
    /// </summary>
    public AppStateSnapshot Snapshot() => new(
        _workflow,
        _indicator,
        _current >= 0 ? _history[_current] : null,
        _lastError,
        _current + 1,
        _history.Count,
        _displayOverlayOpacity);

    public void SetWorkflow(AppWorkflowState state)
    {
        _workflow = state;
        Changed?.Invoke();
    }

    public void SetIndicator(IndicatorDotStatus status)
    {
        _indicator = status;
        Changed?.Invoke();
    }

    public void SetDisplayOverlayOpacity(double opacity)
    {
        _displayOverlayOpacity = opacity;
        Changed?.Invoke();
    }

    /// <summary>
    /// The new answer is appended and becomes the current one, ready behind the green dot. It
    /// clears any earlier error.
    /// </summary>
    public void AddResult(AiResult result)
    {
        _history.Add(result);
        _current = _history.Count - 1;
        _lastError = null;
        _workflow = AppWorkflowState.ResultReady;
        _indicator = IndicatorDotStatus.Ready;
        Changed?.Invoke();
    }

    /// <summary>
    /// The history is kept, so the previous answers stay reachable after a failure.
    /// </summary>
    public void SetError(string message)
    {
        _lastError = message;
        _workflow = AppWorkflowState.Error;
        _indicator = IndicatorDotStatus.Error;
        Changed?.Invoke();
    }

    /// <summary>Returns false, and changes nothing, at the oldest answer.</summary>
    public bool ShowPrevious() => MoveTo(_current - 1);

    /// <summary>Returns false, and changes nothing, at the newest answer.</summary>
    public bool ShowNext() => MoveTo(_current + 1);

    public void Clear()
    {
        _history.Clear();
        _current = -1;
        _lastError = null;
        _workflow = AppWorkflowState.Idle;
        _indicator = IndicatorDotStatus.Hidden;
        Changed?.Invoke();
    }

    private bool MoveTo(int index)
    {
        if (index < 0 || index >= _history.Count)
        {
            return false;
        }

        _current = index;
        Changed?.Invoke();
        return true;
    }
}
