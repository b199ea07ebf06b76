// Stand-in for the Audio Toolkit's AudioController: starts sounds by audio id as AudioObjects and
// keeps the category volumes. No sound is played.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's audio controller: every static call goes to its one live instance, and does nothing
/// (returning null) while there is none.
/// </summary>
public class AudioController : SingletonMonoBehaviour<AudioController>
{
    /// <summary>When false, a sound asked for at zero volume is not started.</summary>
    public bool PlayWithZeroVolume;

    private readonly List<AudioObject> mAudioObjects = new List<AudioObject>();
    private readonly Dictionary<string, float> mCategoryVolumes = new Dictionary<string, float>();
    private readonly Dictionary<string, int> mLastPlayFrame = new Dictionary<string, int>();

    #region Play
    public static AudioObject Play(string audioID)
    {
        return Play(audioID, Vector3.zero, null, 1f, 0f, 0f, false);
    }

    public static AudioObject Play(string audioID, Vector3 worldPosition)
    {
        return Play(audioID, worldPosition, null, 1f, 0f, 0f, false);
    }

    /// <summary>Plays attached to parent, at its position; at the origin when parent is null.</summary>
    public static AudioObject Play(string audioID, Transform parentObj)
    {
        return Play(audioID, parentObj, 1f, 0f, 0f);
    }

    public static AudioObject Play(string audioID, float volume, float delay)
    {
        return Play(audioID, Vector3.zero, null, volume, delay, 0f, false);
    }

    public static AudioObject Play(string audioID, Vector3 worldPosition, Transform parentObj)
    {
        return Play(audioID, worldPosition, parentObj, 1f, 0f, 0f, false);
    }

    public static AudioObject Play(string audioID, Transform parentObj, float volume, float delay, float startTime)
    {
        Vector3 position = parentObj != null ? parentObj.position : Vector3.zero;
        return Play(audioID, position, parentObj, volume, delay, startTime, false);
    }

    /// <summary>
    /// Starts a sound at worldPosition under parentObj, after delay seconds, from startTime seconds in.
    /// Unless allowMultipleRapidSounds, a sound already started this frame is not started again.
    /// Returns null when no controller exists or the sound is not started.
    /// </summary>
    public static AudioObject Play(string audioID, Vector3 worldPosition, Transform parentObj, float volume, float delay, float startTime, bool allowMultipleRapidSounds)
    {
        AudioController controller = Instance;
        if (controller == null || string.IsNullOrEmpty(audioID))
        {
            return null;
        }
        if (volume <= 0f && !controller.PlayWithZeroVolume)
        {
            return null;
        }
        int lastFrame;
        if (!allowMultipleRapidSounds && controller.mLastPlayFrame.TryGetValue(audioID, out lastFrame) && lastFrame == Time.frameCount)
        {
            return null;
        }
        controller.mLastPlayFrame[audioID] = Time.frameCount;

        GameObject go = new GameObject("AudioObject:" + audioID);
        go.transform.position = worldPosition;
        go.transform.SetParent(parentObj != null ? parentObj : controller.transform, true);
        AudioObject audioObject = go.AddComponent<AudioObject>();
        audioObject.Begin(audioID, controller, delay, startTime);
        controller.mAudioObjects.Add(audioObject);
        return audioObject;
    }
    #endregion

    /// <summary>True while a sound with this audio id is playing.</summary>
    /// <summary>
    /// The scene's enabled audio listener, where sounds without a place are played; null when
    /// there is none.
    /// </summary>
    public static AudioListener GetCurrentAudioListener()
    {
        AudioListener listener = Object.FindObjectOfType<AudioListener>();
        return listener != null && listener.isActiveAndEnabled ? listener : null;
    }

    public static bool IsPlaying(string audioID)
    {
        AudioController controller = Instance;
        if (controller == null)
        {
            return false;
        }
        foreach (AudioObject audioObject in controller.mAudioObjects)
        {
            if (audioObject.AudioID == audioID && audioObject.Playing)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Stops every playing sound, fading each out over fadeOut seconds.</summary>
    public static void StopAll(float fadeOut)
    {
        AudioController controller = Instance;
        if (controller == null)
        {
            return;
        }
        foreach (AudioObject audioObject in controller.mAudioObjects.ToArray())
        {
            audioObject.Stop(fadeOut);
        }
    }

    /// <summary>
    /// Sets a category's volume (0 to 1). The last argument is accepted as the toolkit takes it; with
    /// no sound played it changes nothing here.
    /// </summary>
    public static void SetCategoryVolume(string name, float volume, bool applyToPlaying)
    {
        AudioController controller = Instance;
        if (controller == null)
        {
            return;
        }
        controller.mCategoryVolumes[name] = Mathf.Clamp01(volume);
    }

    /// <summary>Releases the clips: the sounds this controller started stop at once.</summary>
    public void UnloadAllAudioClips()
    {
        foreach (AudioObject audioObject in mAudioObjects.ToArray())
        {
            audioObject.Stop();
        }
        mAudioObjects.Clear();
    }

    internal void Forget(AudioObject audioObject)
    {
        mAudioObjects.Remove(audioObject);
    }
}
