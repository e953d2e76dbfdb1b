/*
 * Checks AppState's answer history through snapshots and a counter on its Changed event:
 * appending, moving back and forward, clearing, and how an error sits beside stored answers.
 */
using Pelrelia.Core;
using Pelrelia.Models;
using Xunit;

namespace Pelrelia.Tests;

public sealed class AppStateTests
{
    /// <summary>
    /// Adds the answers in order, so the last one given is current.
    /// </summary>
    private static AppState WithAnswers(params string[] answers)
    {
        var state = new AppState();
        foreach (var answer in answers)
        {
            state.AddResult(new AiResult { Text = answer });
        }

        return state;
    }

    [Fact]
    public void NewAnswerIsAppendedAndBecomesCurrentBehindTheGreenDot()
    {
        var state = WithAnswers("1) A");
        var changes = 0;
        state.Changed += () => changes++;

        state.AddResult(new AiResult { Text = "1) B" });

        var snap = state.Snapshot();
        Assert.Equal("1) B", snap.LatestResult?.Text);
        // Positions count from 1: with two answers and the newer one current, both position and
        // count are 2.
        Assert.Equal((2, 2), (snap.HistoryPosition, snap.HistoryCount));
        Assert.Equal(AppWorkflowState.ResultReady, snap.WorkflowState);
        Assert.Equal(IndicatorDotStatus.Ready, snap.IndicatorStatus);
        // One AddResult raises Changed exactly once.
        Assert.Equal(1, changes);
    }

    [Fact]
    public void PreviousAndNextMoveWithinTheHistoryAndStayPutAtEitherEnd()
    {
        var state = WithAnswers("first", "second", "third");

        // Already at the newest answer, ShowNext fails and the position stays at 3.
        Assert.False(state.ShowNext());
        Assert.Equal(3, state.Snapshot().HistoryPosition);

        Assert.True(state.ShowPrevious());
        Assert.True(state.ShowPrevious());
        // From position 1 there is nothing earlier, so the third step back fails.
        Assert.False(state.ShowPrevious());
        Assert.Equal(("first", 1), (state.Snapshot().LatestResult?.Text, state.Snapshot().HistoryPosition));

        Assert.True(state.ShowNext());
        Assert.Equal("second", state.Snapshot().LatestResult?.Text);
    }

    [Fact]
    public void MovingInAnEmptyHistoryChangesNothing()
    {
        var state = new AppState();
        var changes = 0;
        state.Changed += () => changes++;

        Assert.False(state.ShowPrevious());
        Assert.False(state.ShowNext());
        // In an empty history both moves fail, position and count stay 0, and Changed never fires.
        Assert.Equal((0, 0, 0), (state.Snapshot().HistoryPosition, state.Snapshot().HistoryCount, changes));
    }

    [Fact]
    public void ClearEmptiesTheHistoryAndReturnsToIdleWithTheDotHidden()
    {
        var state = WithAnswers("first", "second");
        // The error is set first so the test can show that Clear removes it as well.
        state.SetError("timeout");

        state.Clear();

        var snap = state.Snapshot();
        Assert.Null(snap.LatestResult);
        Assert.Null(snap.LastError);
        Assert.Equal((0, 0), (snap.HistoryPosition, snap.HistoryCount));
        Assert.Equal(AppWorkflowState.Idle, snap.WorkflowState);
        Assert.Equal(IndicatorDotStatus.Hidden, snap.IndicatorStatus);
    }

    [Fact]
    public void AnErrorKeepsTheHistoryAndTheNextAnswerResetsIt()
    {
        var state = WithAnswers("first");

        // An error keeps the current answer visible while the dot shows Error.
        state.SetError("HTTP 500");
        var failed = state.Snapshot();
        Assert.Equal(("HTTP 500", IndicatorDotStatus.Error), (failed.LastError, failed.IndicatorStatus));
        Assert.Equal("first", failed.LatestResult?.Text);

        state.AddResult(new AiResult { Text = "second" });
        var answered = state.Snapshot();
        // The next answer removes the error and adds to the history.
        Assert.Null(answered.LastError);
        Assert.Equal((IndicatorDotStatus.Ready, 2), (answered.IndicatorStatus, answered.HistoryCount));
    }
}
