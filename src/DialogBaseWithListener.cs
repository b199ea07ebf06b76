using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;

/// <summary>
/// A dialog that follows a simulation's events and the active mode's UX events. Events are queued
/// as they are raised and handed to HandleSimEvent / HandleUXEvent once a frame, in Update, so a
/// dialog never reacts in the middle of a simulation step.
/// </summary>
public class DialogBaseWithListener : DialogBase
{
    protected RTSSimulation mSimulation;

    private readonly List<RTSSimEvent> mSimEventQueue = new List<RTSSimEvent>();
    private readonly List<RTSBaseModeUX.RTSUXEvent> mUXEventQueue = new List<RTSBaseModeUX.RTSUXEvent>();
    private RTSBaseModeUX mListenedUX;

    /// <summary>
    /// Follows this simulation's events from now on; events queued from another one are dropped.
    /// </summary>
    protected void SetSimulation(RTSSimulation sim)
    {
        if (mSimulation != null)
        {
            mSimulation.OnSimEvent -= QueueSimEvent;
            if (!ReferenceEquals(mSimulation, sim))
            {
                mSimEventQueue.Clear();
            }
        }

        mSimulation = sim;

        if (mSimulation != null)
        {
            mSimulation.OnSimEvent += QueueSimEvent;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ListenToUX(Anvil.ActiveUX);
    }

    protected override void OnDisable()
    {
        ListenToUX(null);
        base.OnDisable();
    }

    private void ListenToUX(RTSBaseModeUX ux)
    {
        if (mListenedUX != null)
        {
            mListenedUX.OnUxEvent -= QueueUXEvent;
        }

        mListenedUX = ux;

        if (mListenedUX != null)
        {
            mListenedUX.OnUxEvent += QueueUXEvent;
        }
    }

    private void QueueSimEvent(RTSSimEvent simEvent)
    {
        mSimEventQueue.Add(simEvent);
    }

    private void QueueUXEvent(RTSBaseModeUX.RTSUXEvent uxEvent)
    {
        mUXEventQueue.Add(uxEvent);
    }

    protected override void Update()
    {
        base.Update();

        if (mSimulation != null && mSimEventQueue.Count > 0)
        {
            List<RTSSimEvent> simEvents = new List<RTSSimEvent>(mSimEventQueue);
            mSimEventQueue.Clear();
            foreach (RTSSimEvent simEvent in simEvents)
            {
                HandleSimEvent(simEvent);
            }
        }

        if (mUXEventQueue.Count > 0)
        {
            List<RTSBaseModeUX.RTSUXEvent> uxEvents = new List<RTSBaseModeUX.RTSUXEvent>(mUXEventQueue);
            mUXEventQueue.Clear();
            foreach (RTSBaseModeUX.RTSUXEvent uxEvent in uxEvents)
            {
                HandleUXEvent(uxEvent);
            }
        }
    }

    /// <summary>One queued simulation event; a dialog reacts to the ones it cares about.</summary>
    protected virtual void HandleSimEvent(RTSSimEvent simEvent)
    {
    }

    /// <summary>One queued UX event; a dialog reacts to the ones it cares about.</summary>
    protected virtual void HandleUXEvent(RTSBaseModeUX.RTSUXEvent uxEvent)
    {
    }

    protected virtual void OnDestroy()
    {
        SetSimulation(null);
        ListenToUX(null);
    }
}
