// Stand-in for the Audio Toolkit's AudioObject: one sound started by AudioController. No sound is
// played; the object keeps its play state, its play position and its fades.
using UnityEngine;

/// <summary>
/// A started sound: playing from its start (after its delay) until stopped, faded out or destroyed.
/// </summary>
public class AudioObject : MonoBehaviour
{
    private string mAudioID;
    private AudioController mController;
    private float mDelay;
    private float mAudioTime;
    private float mVolume = 1f;
    private float mFadeRate;
    private bool mStopped;

    internal void Begin(string audioID, AudioController controller, float delay, float startTime)
    {
        mAudioID = audioID;
        mController = controller;
        mDelay = delay;
        mAudioTime = startTime;
    }

    internal string AudioID
    {
        get { return mAudioID; }
    }

    /// <summary>True from Play until the sound is stopped or its fade-out ends.</summary>
    internal bool Playing
    {
        get { return !mStopped && this != null; }
    }

    /// <summary>Seconds into the sound, counting from the start time it was played at.</summary>
    public float audioTime
    {
        get { return mAudioTime; }
    }

    /// <summary>Stops the sound at once and removes its object.</summary>
    public void Stop()
    {
        if (mStopped)
        {
            return;
        }
        mStopped = true;
        if (mController != null)
        {
            mController.Forget(this);
        }
        Destroy(gameObject);
    }

    /// <summary>Fades the sound out over fadeOutTime seconds, then stops it; no fade stops it at once.</summary>
    public void Stop(float fadeOutTime)
    {
        if (fadeOutTime > 0f)
        {
            FadeOut(fadeOutTime);
        }
        else
        {
            Stop();
        }
    }

    /// <summary>Lowers the volume to nothing over fadeOutTime seconds, then stops the sound.</summary>
    public void FadeOut(float fadeOutTime)
    {
        if (fadeOutTime <= 0f)
        {
            Stop();
            return;
        }
        mFadeRate = -mVolume / fadeOutTime;
    }

    /// <summary>Raises the volume from nothing to full over fadeInTime seconds.</summary>
    public void FadeIn(float fadeInTime)
    {
        if (fadeInTime <= 0f)
        {
            mVolume = 1f;
            mFadeRate = 0f;
            return;
        }
        mVolume = 0f;
        mFadeRate = 1f / fadeInTime;
    }

    /// <summary>Removes the sound's object at once, without a fade.</summary>
    public void DestroyAudioObject()
    {
        Stop();
    }

    private void Update()
    {
        if (mStopped)
        {
            return;
        }
        float dt = Time.deltaTime;
        if (mDelay > 0f)
        {
            mDelay -= dt;
            if (mDelay > 0f)
            {
                return;
            }
            dt = -mDelay;
            mDelay = 0f;
        }
        mAudioTime += dt;
        if (mFadeRate != 0f)
        {
            mVolume += mFadeRate * dt;
            if (mVolume >= 1f && mFadeRate > 0f)
            {
                mVolume = 1f;
                mFadeRate = 0f;
            }
            else if (mVolume <= 0f && mFadeRate < 0f)
            {
                mVolume = 0f;
                Stop();
            }
        }
    }

    private void OnDestroy()
    {
        mStopped = true;
        if (mController != null)
        {
            mController.Forget(this);
        }
    }
}
