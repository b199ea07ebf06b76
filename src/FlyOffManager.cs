/*
 * Pools FlyOff popups in an active list and a free list. PushFlyOff reuses a free instance through
 * ResetData or creates one, adds it to the active list and returns a rising handle. Update sends
 * each waiting active popup once its container is active in the hierarchy, and collects finished
 * ones. ProcessCompletedFlyOffs then moves them to the free list after the loop, so the active
 * list is not changed during enumeration.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyOffManager : MonoBehaviour
{
    private List<FlyOff> mFlyOffListActive;
    private List<FlyOff> mFlyOffListFree;

    private List<FlyOff> mFlyOffsCompleted;

    /// <summary>
    /// The handle starts at 0 and is post-incremented, so the first push returns 0, and -1 means
    /// failure.
    /// </summary>
    private int mFlyOffNextHandle = 0;//Incremting number used as the flyoff handle assigned when a flyoff it pushed


	// Use this for initialization
	void Start ()
    {
        mFlyOffListActive = new List<FlyOff>();
        mFlyOffListFree   = new List<FlyOff>();

        mFlyOffsCompleted = new List<FlyOff>();
        mFlyOffNextHandle = 0;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (mFlyOffListActive.Count > 0)
        {
            foreach(FlyOff flyoff in mFlyOffListActive)
            {
                // A popup that is neither finished nor active is waiting. If its container is
                // inactive, it stays queued until a later frame.
                if (flyoff != null && !flyoff.Finished && !flyoff.Active
                    && flyoff.Container != null && flyoff.Container.activeInHierarchy)
                {
                    flyoff.SendFlyOff();
                }

                // Removal is deferred to ProcessCompletedFlyOffs because the list is being
                // enumerated.
                if (flyoff.Finished)
                {
                    mFlyOffsCompleted.Add(flyoff);
                }
            }
        }

        ProcessCompletedFlyOffs();
	}

    private void ProcessCompletedFlyOffs()
    {
        foreach (var flyoff in mFlyOffsCompleted)
        {
            mFlyOffListActive.Remove(flyoff);
            mFlyOffListFree.Add(flyoff);
        }

        mFlyOffsCompleted.Clear();
    }

    /// <summary>
    /// Start rebuilds empty lists and restarts handles at 0, so earlier pooled instances are no
    /// longer referenced.
    /// </summary>
    public void Reset()
    {
        CancelAllFlyOffs();
        Start();
    }

    public int PushFlyOff(GameObject container, System.Object messageData)
    {
        if (mFlyOffListFree.Count < 1)
        {
            var component = FlyOff.CreateNewFlyoff(container, messageData);

            //Let this one be self managing because it was pushed this ring
            mFlyOffListActive.Add(component);
            // CreateNewFlyoff does not set the handle, so it is assigned here.
            component.FlyOffHandle = mFlyOffNextHandle;
        }
        else
        {
            // Reuses the first free instance and gives it the handle.
            bool success = mFlyOffListFree[0].ResetData(container, messageData, mFlyOffNextHandle);

            if (!success)
            {
                return -1;
            }

            mFlyOffListActive.Add(mFlyOffListFree [0]);
            mFlyOffListFree.RemoveAt(0);
        }
        // Returns the handle before incrementing it.
        return mFlyOffNextHandle++;
    }

    /// <summary>
    /// Deactivate marks the popup Finished, so the next Update moves it to the free list.
    /// </summary>
    public void CancelFlyOff(int index)
    {
        foreach (FlyOff flyoff in mFlyOffListActive)
        {
            if(flyoff.FlyOffHandle == index)
            {
                LeanTween.cancel(flyoff.gameObject);
                flyoff.Deactivate();
            }
        }
    }

    public void CancelAllFlyOffs()
    {
        foreach (FlyOff flyoff in mFlyOffListActive)
        {
            if (flyoff != null && flyoff.gameObject != null)
            {
                LeanTween.cancel(flyoff.gameObject);
                flyoff.Deactivate();
            }
        }
    }
}
