/*
 * Static front end over AudioController that gates most playback calls on IsInitialized,
 * reference-counts extra audio controller prefabs loaded by asset name, and runs a few looping
 * channels that each remember the clip they replaced. LoadAudioController and
 * UnloadAudioController are paired per name. The loaded prefab is instantiated under
 * RootAudioController, which must be set before the load completes. Music and effects volumes are
 * cached in static fields and reapplied to each newly loaded controller. Cleanup stops the looping
 * channels, tears down every controller and destroys the root, after which Initialize has to run
 * again before sounds play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Unity;

public class BFAudioManager
{
    /// <summary>
    /// Each value maps by its int value to one LoopingChannelData entry, so a channel holds at most
    /// one current clip at a time.
    /// </summary>
    public enum LoopingChannels
    {
        Music,
        Ambient1,
        Ambient2
    }


    /// <summary>
    /// Per-channel state: the clip now playing and the one it replaced, plus the replaced clip's
    /// playback time so SetLoopingChannelToPrevious can resume it where it left off.
    /// </summary>
    private class LoopingChannelData
    {
        public string mCurrentClipName;
        public string mPreviousClipName;
        public PoolableReference<AudioObject> mCurrentAudioObject = new PoolableReference<AudioObject>();
        public PoolableReference<AudioObject> mPreviousAudioObject = new PoolableReference<AudioObject>();
        /// <summary>
        /// Audio time captured when the current clip was moved to the previous slot; 0 when there
        /// was nothing to move.
        /// </summary>
        public float mPreviousAudioPos = 0;
    }


    public static bool IsInitialized { get; private set; }
    /// <summary>
    /// Keyed by (int)LoopingChannels; GetLoopingChannel creates entries on first use and nothing
    /// here removes them.
    /// </summary>
    private static Dictionary<int, LoopingChannelData> mLoopingChannelData = new Dictionary<int, LoopingChannelData>();

    /// <summary>
    /// One entry per controller asset name, shared by all callers, kept until its refCount reaches
    /// zero or Cleanup runs.
    /// </summary>
    private static Dictionary<string, AudioControllerRef> mControllers = new Dictionary<string, AudioControllerRef>();

    // Settings:
    private static float elsaNiaVolume = -1;
    /// <summary>
    /// -1 means no value has been stored yet; GetMusicVolume and GetEffectsVolume return it as is.
    /// </summary>
    private static float mMusicVolume = -1;

    /// <summary>
    /// Parent for every instantiated controller and destroyed by Cleanup. While it is null,
    /// SetMusicVolume skips the category update, and SetEffectsVolume skips it unless forced.
    /// </summary>
    public static GameObject RootAudioController = null;

    /// <summary>
    /// Only sets the flag; it does not create RootAudioController, which callers assign directly.
    /// </summary>
    public static void Initialize()
    {
        IsInitialized = true;
    }

    /// <summary>
    /// Bookkeeping for one loaded controller: the pending request (null once it completes or is
    /// cancelled), the instantiated copy, its AudioController component, and how many
    /// LoadAudioController calls still hold it.
    /// </summary>
    private class AudioControllerRef
    {
        public IAssetRequest<GameObject> assetRequest;
        public GameObject gameObject;
        public int refCount;
        public AudioController controller;
    }
    /// <summary>
    /// Starts the load only on the first call for a name; later calls just increment refCount. The
    /// callback is attached only on that first call, so later callers' callbacks are ignored, and
    /// once the load has finished they get null back because assetRequest is cleared. Example: two
    /// loads of one name give refCount 2, and the controller survives the first unload.
    /// </summary>
    public static IAssetRequest<GameObject> LoadAudioController(string name, Action<IAssetRequest<GameObject>> callback = null)
    {
        AudioControllerRef controllerRef = null;
        if (!mControllers.TryGetValue(name, out controllerRef))
        {
            controllerRef = new AudioControllerRef();
            // The completion lambda captures controllerRef, so it updates this entry even though
            // the dictionary add happens after the request is made.
            controllerRef.assetRequest = AssetManager.RequestAsset<GameObject>(name, (IAssetRequest<GameObject> req) =>
            {
                // Clearing the request marks the load as finished, so UnloadControlerRef will not
                // try to cancel it.
                controllerRef.assetRequest = null;
                if (req.asset != null)
                {
                    // Instantiate the asset to make it mutable
                    controllerRef.gameObject = UnityEngine.Object.Instantiate(req.asset) as GameObject;
                    // Requires RootAudioController to be non-null when the load completes.
                    controllerRef.gameObject.transform.parent = RootAudioController.transform;
                    controllerRef.controller = controllerRef.gameObject.GetComponent<AudioController>();
                    controllerRef.controller.PlayWithZeroVolume = true;

                    // Give it our current volume settings
                    SetMusicVolume(mMusicVolume, true);
                    // Both setters are forced because the cached values have not changed, and an
                    // unforced call with an equal value would skip the category update.
                    SetEffectsVolume(elsaNiaVolume, true);
                }

                // The callback runs whether or not the asset loaded, so callers must check
                // req.asset themselves.
                if (callback != null)
                {
                    callback(req);
                }
            });

            // Adding the entry while the request is still pending means a second load of the same
            // name reuses it instead of starting another request.
            mControllers.Add(name, controllerRef);
        }

        ++controllerRef.refCount;

        return controllerRef.assetRequest;
    }

    /// <summary>
    /// Decrements the count for name and tears the controller down at zero, cancelling the load if
    /// it is still pending. Unknown names, including extra unloads after the entry was removed, are
    /// ignored.
    /// </summary>
    public static void UnloadAudioController(string name)
    {
        AudioControllerRef controllerRef = null;
        if (mControllers.TryGetValue(name, out controllerRef))
        {
            --controllerRef.refCount;
            if (controllerRef.refCount == 0)
            {
                mControllers.Remove(name);
                UnloadControlerRef(controllerRef);
            }
        }
    }

    /// <summary>
    /// No-op unless initialized. Looping channels are stopped first while their audio objects still
    /// exist, then the per-name controllers, then the root. Afterwards IsInitialized is false, so
    /// play calls return null until Initialize runs again.
    /// </summary>
    public static void Cleanup()
    {
        if (!IsInitialized)
        {
            return;
        }

        // A fade of 0 moves each current clip to the previous slot and stops it with no fade; the
        // channel entries themselves stay in the dictionary.
        foreach(LoopingChannels channel in Enum.GetValues(typeof(LoopingChannels)))
        {
            StopSoundOnLoopingChannel(channel, 0);
        }

        // Unload all the controller asset load requests
        foreach(KeyValuePair<string, AudioControllerRef> kvp in mControllers)
        {
            UnloadControlerRef(kvp.Value);
        }
        // With the map cleared, a later UnloadAudioController from an earlier holder finds nothing
        // and does nothing.
        mControllers.Clear();

        // Unload and destroy the main audio controller
        if (RootAudioController != null)
        {
            AudioController ac = RootAudioController.GetComponent<AudioController>();
            if (ac != null)
            {
                ac.UnloadAllAudioClips();
            }
            UnityEngine.Object.DestroyImmediate(RootAudioController);
            RootAudioController = null;
        }

        IsInitialized = false;
    }

    /// <summary>
    /// Releases whatever stage the load reached: it cancels a pending request, unloads the
    /// controller's clips, then destroys the instantiated copy. Each field is nulled, so a second
    /// call on the same ref does nothing.
    /// </summary>
    private static void UnloadControlerRef(AudioControllerRef controllerRef)
    {
        if (controllerRef.assetRequest != null)
        {
            AssetManager.CancelAssetRequest(controllerRef.assetRequest);
            controllerRef.assetRequest = null;
        }
        if (controllerRef.controller != null)
        {
            controllerRef.controller.UnloadAllAudioClips();
            controllerRef.controller = null;
        }

        if (controllerRef.gameObject != null)
        {
            UnityEngine.Object.DestroyImmediate(controllerRef.gameObject);
            controllerRef.gameObject = null;
        }
    }

	public static bool IsPlaying(string name)
	{
        return IsInitialized && AudioController.IsPlaying(name);
	}

    /// <summary>
    /// Each PlaySound overload returns null instead of playing when not initialized, when name is
    /// null or empty, or when no AudioController singleton exists.
    /// </summary>
    public static AudioObject PlaySound(string name, Vector3 pos)
    {
        if (IsInitialized && !string.IsNullOrEmpty(name) && (SingletonMonoBehaviour<AudioController>.Instance != null))
        {
            return AudioController.Play(name, pos);
        }
        return null;
    }

    public static AudioObject PlaySound(string name, Transform parent)
    {
        if (IsInitialized && !string.IsNullOrEmpty(name) && (SingletonMonoBehaviour<AudioController>.Instance != null))
        {
            return AudioController.Play(name, parent);
        }
        return null;
    }

    /// <summary>
    /// Parents the sound to the current audio listener so it follows it; with no listener, trf
    /// stays null and Play receives a null parent.
    /// </summary>
    public static AudioObject PlaySound(string name)
    {
        if (IsInitialized && !string.IsNullOrEmpty(name) && SingletonMonoBehaviour<AudioController>.Instance != null)
        {
            Transform trf = null;
            var audioListener = AudioController.GetCurrentAudioListener();
            if (audioListener != null)
            {
                trf = audioListener.transform;
            }
            return AudioController.Play(name, trf);
        }
        return null;
    }

    /// <summary>
    /// Plays with a fixed 1.0f and the given delay, without a position or parent.
    /// </summary>
    public static AudioObject PlaySound(string name, float delay)
    {
        if (IsInitialized && !string.IsNullOrEmpty(name) && SingletonMonoBehaviour<AudioController>.Instance != null)
        {
            return AudioController.Play(name, 1.0f, delay);
        }
        return null;
    }

    /// <summary>
    /// Splits name on commas and plays each part at parent's position, parented to it, returning
    /// only the last part's AudioObject. Example: "a,b" plays a, then b, and returns b's object.
    /// Parts are not trimmed, and this form does not check for the AudioController singleton.
    /// </summary>
    public static AudioObject PlayCompositeSound(string name, Transform parent)
    {
        if (IsInitialized && !string.IsNullOrEmpty(name))
        {
            AudioObject ret = null;
            string[] split = name.Split(',');
            for (int i = 0; i < split.Length; i++)
            {
                ret = AudioController.Play(split[i], parent.position, parent);
            }
            return ret;
        }
        return null;
    }

    /// <summary>
    /// Plays every name at parent and returns the last result, passing allowMultipleRapidSounds
    /// through to Play; an empty list returns null.
    /// </summary>
    public static AudioObject PlayCompositeSound(List<string> sounds, Transform parent, bool allowMultipleRapidSounds = false)
    {
        if (sounds == null || !IsInitialized)
            return null;

        AudioObject ret = null;

        foreach (string s in sounds)
        {
            ret = AudioController.Play(s, parent.position, parent, 1.0f, 0.0f, 0.0f, allowMultipleRapidSounds);
        }
        return ret;
    }

    /// <summary>
    /// Collects one entry per sound in list order, including any null results from Play, so indexes
    /// line up with sounds. The out list is null when sounds is null or the manager is not
    /// initialized.
    /// </summary>
    public static void PlayCompositeSound(List<string> sounds, Transform parent, bool allowMultipleRapidSounds, out List<AudioObject> audioObjects)
    {
        if (sounds == null || !IsInitialized)
        {
            audioObjects = null;
            return;
        }
        audioObjects = new List<AudioObject>();
        foreach (string s in sounds)
        {
            AudioObject obj = AudioController.Play(s, parent.position, parent, 1.0f, 0.0f, 0.0f, allowMultipleRapidSounds);
            audioObjects.Add(obj);
        }
    }

    /// <summary>
    /// List form without a position; returns the last sound's object, or null for an empty list.
    /// </summary>
    public static AudioObject PlayCompositeSound(List<string> sounds)
    {
        if (sounds == null || !IsInitialized)
            return null;

        AudioObject ret = null;

        foreach (string s in sounds)
        {
            ret = AudioController.Play(s);
        }
        return ret;
    }

    /// <summary>
    /// Plays each sound at a fixed world position rather than following a transform.
    /// </summary>
    public static AudioObject PlayCompositeSound(List<string> sounds, Vector3 worldPosition)
    {
        if (sounds == null || !IsInitialized)
            return null;

        AudioObject ret = null;

        foreach (string s in sounds)
        {
            ret = AudioController.Play(s, worldPosition);
        }
        return ret;
    }

    /// <summary>
    /// Comma-separated form of the unpositioned list overload; splitting works as in the parented
    /// string version.
    /// </summary>
    public static AudioObject PlayCompositeSound(string name)
    {
        if (IsInitialized && !string.IsNullOrEmpty(name))
        {
            AudioObject ret = null;
            string[] split = name.Split(',');
            for (int i = 0; i < split.Length; i++)
            {
                ret = AudioController.Play(split[i]);
            }
            return ret;
        }
        return null;
    }

    /// <summary>
    /// Comma-separated form that plays each part at worldPosition.
    /// </summary>
    public static AudioObject PlayCompositeSound(string name, Vector3 worldPosition)
    {
        if (IsInitialized && !string.IsNullOrEmpty(name))
        {
            AudioObject ret = null;
            string[] split = name.Split(',');
            for (int i = 0; i < split.Length; i++)
            {
                ret = AudioController.Play(split[i], worldPosition);
            }
            return ret;
        }
        return null;
    }

    public static void StopAll(float fadeTime = 0f)
    {
        if (IsInitialized)
        {
            AudioController.StopAll(fadeTime);
        }
    }

    /// <summary>
    /// Works whether or not the manager is initialized; a null object is ignored.
    /// </summary>
    public static void StopSound(AudioObject obj)
    {
        if (obj != null)
        {
            obj.Stop();
        }
    }

    /// <summary>
    /// Get-or-create, so the result is never null and callers such as SetLoopingChannelToPrevious
    /// need no null check.
    /// </summary>
    private static LoopingChannelData GetLoopingChannel(LoopingChannels channel)
    {
        LoopingChannelData data = null;
        mLoopingChannelData.TryGetValue((int)channel, out data);

        if (data == null)
        {
            data = new LoopingChannelData();
            mLoopingChannelData.Add((int)channel, data);
        }

        return data;
    }


    /// <summary>
    /// Switches a channel to clipName with a crossfade: the old previous clip is destroyed, the
    /// current one becomes previous and fades out over fadeTime, and the new one fades in from
    /// startTime. Only one clip back is remembered. Example: Music plays A, then B is requested; A
    /// is stored with its time, say 42s, and SetLoopingChannelToPrevious later plays A from 42s,
    /// with B as previous.
    /// </summary>
    public static void PlaySoundOnLoopingChannel(LoopingChannels channel, string clipName, float fadeTime = 0, float startTime = 0)
    {
        LoopingChannelData data = GetLoopingChannel(channel);

        // Also returns when both names are null, so stopping an already stopped channel has no
        // effect.
        if (data.mCurrentClipName == clipName)
            return;

        // Stop the previous clip, if any...move the current one to take its place
        if (data.mPreviousAudioObject.Get() != null)
        {
            // Destroyed outright rather than faded, so a clip still fading out from an earlier
            // switch is cut off.
            data.mPreviousAudioObject.Get().DestroyAudioObject();
        }

        AudioObject current = data.mCurrentAudioObject.Get();

        // With no current object the previous slot is cleared, so after a stop followed by a play,
        // SetLoopingChannelToPrevious has nothing to return to.
        if (current == null)
        {
            data.mPreviousAudioObject.Set(null);
            data.mPreviousAudioPos = 0;
            data.mPreviousClipName = null;
        }
        else
        {
            data.mPreviousAudioObject.Set(current);
            // The time is read before Stop, so the resume point is where the clip was when it was
            // replaced.
            data.mPreviousAudioPos = current.audioTime;
            data.mPreviousClipName = data.mCurrentClipName;
            current.Stop(fadeTime);
        }

        AudioObject newClip = null;

        // Start the new clip
        if (clipName != null && Camera.main != null)
        {
            // Parented to the main camera; with no main camera the channel ends up empty, even for
            // a valid name.
            newClip = AudioController.Play(clipName, Camera.main.transform, 1.0f, 0, startTime);

            DebugUtils.Assert(newClip != null, "Audio clip not found: " + clipName);
        }

        // When Play gave nothing, no current name is recorded, so a later request for the same
        // name is tried again instead of being treated as already playing.
        if (newClip == null)
        {
            data.mCurrentClipName = null;
            data.mCurrentAudioObject.Set(null);
        }
        else
        {
            newClip.FadeIn(fadeTime);
            data.mCurrentClipName = clipName;
            data.mCurrentAudioObject.Set(newClip);
        }
    }

    /// <summary>
    /// Defaults to a 1 second fade, unlike the 0 default for playing; the stopped clip stays in the
    /// previous slot for SetLoopingChannelToPrevious.
    /// </summary>
    public static void StopSoundOnLoopingChannel(LoopingChannels channel, float fadeTime = 1)
    {
        PlaySoundOnLoopingChannel(channel, null, fadeTime);
    }

    public static void SetLoopingChannelToPrevious(LoopingChannels channel, float fadeTime = 0)
    {
        LoopingChannelData data = GetLoopingChannel(channel);
        BFDebug.Assert(data != null);
        // The previous name and time are copied into arguments before the call overwrites them,
        // which makes the swap work; a null previous name simply stops the channel.
        PlaySoundOnLoopingChannel(channel, data.mPreviousClipName, fadeTime, data.mPreviousAudioPos);
    }

    /// <summary>
    /// The cache is updated even when the category call is skipped, so a controller loaded later
    /// still receives it through the forced reapply. Equal values are skipped unless forced.
    /// </summary>
    public static void SetMusicVolume(float volume, bool force = false)
    {
        if ((BFAudioManager.RootAudioController != null) && (volume != mMusicVolume || force))
        {
            AudioController.SetCategoryVolume("Music", volume, false);
        }

        mMusicVolume = volume;
    }

    public static float GetMusicVolume()
    {
        return mMusicVolume;
    }

    /// <summary>
    /// Applies one volume to all eight effect-side categories. Here force also bypasses the
    /// RootAudioController check, unlike SetMusicVolume.
    /// </summary>
    public static void SetEffectsVolume(float volume, bool force = false)
    {
        if (((BFAudioManager.RootAudioController != null) && (volume != elsaNiaVolume)) || force)
        {
            AudioController.SetCategoryVolume("Ambience 2D", volume, false);
            AudioController.SetCategoryVolume("Ambience 3D", volume, false);
            AudioController.SetCategoryVolume("SFX 2D", volume, false);
            AudioController.SetCategoryVolume("SFX 3D", volume, false);
            AudioController.SetCategoryVolume("UI 2D", volume, false);
            AudioController.SetCategoryVolume("UI 3D", volume, false);
            AudioController.SetCategoryVolume("VO 2D", volume, false);
            AudioController.SetCategoryVolume("VO 3D", volume, false);
        }

        elsaNiaVolume = volume;
    }

    public static float GetEffectsVolume()
    {
        return elsaNiaVolume;
    }
}
