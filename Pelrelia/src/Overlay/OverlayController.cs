/*
 * Drives the text overlay window and the indicator dot window from snapshots of the shared
 * AppState. The controller creates one instance of each window and closes both in Dispose. Sync
 * works out what should be on screen from the snapshot. ToggleOverlay flips the overlay and writes
 * the matching workflow and indicator states back to AppState. RefreshVisibleOverlay reapplies
 * config to an overlay that is already shown.
 */
using Pelrelia.Core;
using Pelrelia.Models;

namespace Pelrelia.Overlay;

public sealed class OverlayController
{
    private readonly AppState _appState;
    private readonly OverlayWindow _overlayWindow = new();
    private readonly IndicatorDotWindow _indicatorWindow = new();
    /// <summary>
    /// Set true only by ToggleOverlay; every hide path clears it. It can disagree with the workflow
    /// state held in AppState.
    /// </summary>
    private bool _overlayVisible;

    public OverlayController(AppState appState) => _appState = appState;

    public bool IsOverlayVisible => _overlayVisible;

    /// <summary>
    /// Hides the overlay without updating AppState. A later Sync therefore skips the overlay
    /// branch, because this flag is false, and shows only the dot.
    /// </summary>
    public void HideOverlayForCapture()
    {
        if (!_overlayVisible)
        {
            return;
        }

        _overlayWindow.Hide();
        _overlayVisible = false;
    }

    public void Sync(AppConfig config)
    {
        var snapshot = _appState.Snapshot();
        // With an idle workflow and an empty history, both windows are hidden.
        if (snapshot.WorkflowState == AppWorkflowState.Idle && snapshot.HistoryCount == 0)
        {
            _overlayWindow.Hide();
            _indicatorWindow.ApplyStatus(IndicatorDotStatus.Hidden, config);
            _overlayVisible = false;
            return;
        }

        // The overlay stays up only when this controller showed it, AppState says OverlayVisible,
        // and a result exists.
        if (_overlayVisible && snapshot.WorkflowState == AppWorkflowState.OverlayVisible && snapshot.LatestResult is not null)
        {
            _overlayWindow.ApplyConfig(config, snapshot.LatestResult.Text);
            _overlayWindow.Show();
            _indicatorWindow.ApplyStatus(IndicatorDotStatus.Viewing, config);
            return;
        }

        // In every other case the overlay is hidden and the dot follows the snapshot's indicator
        // status.
        if (_overlayVisible)
        {
            _overlayWindow.Hide();
            _overlayVisible = false;
        }

        var dotStatus = snapshot.IndicatorStatus;
        if (dotStatus != IndicatorDotStatus.Hidden)
        {
            _indicatorWindow.ApplyStatus(dotStatus, config);
        }
        else
        {
            _indicatorWindow.Hide();
        }
    }

    public void ToggleOverlay(AppConfig config)
    {
        var snapshot = _appState.Snapshot();
        if (snapshot.LatestResult is null)
        {
            return;
        }

        if (_overlayVisible)
        {
            _overlayWindow.Hide();
            _overlayVisible = false;
            // Writes ResultReady and Ready to AppState first, so the following Sync redraws the
            // dot from the updated state.
            _appState.SetWorkflow(AppWorkflowState.ResultReady);
            _appState.SetIndicator(IndicatorDotStatus.Ready);
            Sync(config);
        }
        else
        {
            // The showing path sets the dot to Viewing directly instead of calling Sync.
            _overlayWindow.ApplyConfig(config, snapshot.LatestResult.Text);
            _overlayWindow.Show();
            _overlayVisible = true;
            _appState.SetWorkflow(AppWorkflowState.OverlayVisible);
            _appState.SetIndicator(IndicatorDotStatus.Viewing);
            _indicatorWindow.ApplyStatus(IndicatorDotStatus.Viewing, config);
        }
    }

    public void RefreshVisibleOverlay(AppConfig config)
    {
        // Does nothing unless the overlay is shown and a result exists.
        if (!_overlayVisible)
        {
            return;
        }

        var snapshot = _appState.Snapshot();
        if (snapshot.LatestResult is null)
        {
            return;
        }

        _overlayWindow.ApplyConfig(config, snapshot.LatestResult.Text);
        _indicatorWindow.ApplyStatus(IndicatorDotStatus.Viewing, config);
    }

    public void Dispose()
    {
        // Closing the dot window also stops its blink timer through its OnClosed override.
        _overlayWindow.Close();
        _indicatorWindow.Close();
    }
}
