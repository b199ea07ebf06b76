// Stands in for the Unity engine: the legacy Animation component (keeps its clips by name and the clip
// asked to play; plays nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Plays named clips on a mesh without an Animator controller.</summary>
    public sealed class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> mClips = new Dictionary<string, AnimationClip>();
        string mPlaying;

        public void AddClip(AnimationClip clip, string newName)
        {
            mClips[newName] = clip;
        }

        /// <summary>The clip held under that name, or null.</summary>
        public AnimationClip GetClip(string name)
        {
            AnimationClip clip;
            return name != null && mClips.TryGetValue(name, out clip) ? clip : null;
        }

        /// <summary>Starts the named clip; false when the component holds no clip of that name.</summary>
        public bool Play(string animation)
        {
            if (GetClip(animation) == null)
            {
                return false;
            }
            mPlaying = animation;
            return true;
        }

        /// <summary>Blends into the named clip; here it simply becomes the playing one.</summary>
        public void CrossFade(string animation)
        {
            Play(animation);
        }

        public bool IsPlaying(string name)
        {
            return mPlaying != null && mPlaying == name;
        }
    }
}
