// Stands in for the Unity engine: the legacy Animation component. Its clips are assets of a mesh's
// import, which can't be had here, so it holds none and plays nothing.
namespace UnityEngine
{
    /// <summary>Plays named clips on a mesh without an Animator controller.</summary>
    public sealed class Animation : Behaviour
    {
        /// <summary>The clip held under that name: none, as no clip asset is loaded.</summary>
        public AnimationClip GetClip(string name)
        {
            return null;
        }

        /// <summary>Starts the named clip; false when the component holds no clip of that name.</summary>
        public bool Play(string animation)
        {
            return GetClip(animation) != null;
        }

        /// <summary>Blends into the named clip, as Play starts it.</summary>
        public void CrossFade(string animation)
        {
            Play(animation);
        }

        /// <summary>Whether the named clip plays: none can.</summary>
        public bool IsPlaying(string name)
        {
            return GetClip(name) != null;
        }
    }
}
