using System.Diagnostics;
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.Session;

/// <summary>
/// How long the player waits going from one screen to another: timed from the start of the move
/// to the arrival, and logged in the session's client metrics.
/// </summary>
public partial class UIManager
{
    private const string TransitionMetricType = "Transition";

    private readonly Stopwatch mTransitionWatch = new Stopwatch();
    private string mTransitionFrom;
    private string mTransitionTo;
    private string mTransitionDetail;

    /// <summary>Starts timing a move from one screen to another (a later start replaces it).</summary>
    public void StartTransitionMetric(string from, string to, string detail = null)
    {
        mTransitionFrom = from;
        mTransitionTo = to;
        mTransitionDetail = detail;
        mTransitionWatch.Reset();
        mTransitionWatch.Start();
    }

    /// <summary>The screen arrived: logs the move that was going to it, if any.</summary>
    public void FinishTransitionMetric(string to)
    {
        if (!mTransitionWatch.IsRunning || mTransitionTo != to)
        {
            return;
        }

        mTransitionWatch.Stop();
        RTSSession session = Anvil.Session;
        if (session != null)
        {
            session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, TransitionMetricType, mTransitionWatch.ElapsedMilliseconds, mTransitionFrom, mTransitionTo, mTransitionDetail);
        }
        mTransitionTo = null;
    }
}
