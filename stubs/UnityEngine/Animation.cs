// Stands in for the Unity engine: Animator (keeps its parameters and the state asked for; plays nothing),
// StateMachineBehaviour, ScriptableObject and the animation value types.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>A data object that is not attached to a GameObject.</summary>
    public class ScriptableObject : Object
    {
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    /// <summary>A parameter the animator holds.</summary>
    public class AnimatorControllerParameter
    {
        public string name { get; set; }

        public int nameHash
        {
            get { return Animator.StringToHash(name); }
        }

        public AnimatorControllerParameterType type { get; set; }
    }

    /// <summary>The state a layer is in; time does not move without playback.</summary>
    public struct AnimatorStateInfo
    {
        internal int mHash;
        internal float mNormalizedTime;

        public float normalizedTime
        {
            get { return mNormalizedTime; }
        }

        /// <summary>Seconds one pass of the state takes (no clips play here, so 0).</summary>
        public float length
        {
            get { return 0f; }
        }
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }

        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; set; }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>A curve through keys, evaluated linearly between them.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        /// <summary>
        /// Unity interpolates with the keys' tangents. This stub always draws straight lines
        /// between keys, so it matches Unity only for curves shaped like those Linear makes.
        /// </summary>
        public float Evaluate(float time)
        {
            Keyframe[] k = keys;
            if (k.Length == 0)
            {
                return 0f;
            }
            if (time <= k[0].time)
            {
                return k[0].value;
            }
            for (int i = 1; i < k.Length; i++)
            {
                if (time <= k[i].time)
                {
                    float span = k[i].time - k[i - 1].time;
                    float t = span > 0f ? (time - k[i - 1].time) / span : 1f;
                    return k[i - 1].value + (k[i].value - k[i - 1].value) * t;
                }
            }
            return k[k.Length - 1].value;
        }
    }

    /// <summary>Holds animator parameters (bool, int, float, trigger) and the state last asked for; plays nothing.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> mValues = new Dictionary<int, object>();
        readonly List<AnimatorControllerParameter> mParameters = new List<AnimatorControllerParameter>();
        readonly Dictionary<int, AnimatorStateInfo> mStates = new Dictionary<int, AnimatorStateInfo>();

        /// <summary>Unity's hash of a name: CRC-32 of its UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return (int)~crc;
        }

        public bool isInitialized
        {
            get { return gameObject != null && gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// Fixed at 1 in this stub. Unity reports the number of layers in the controller.
        /// </summary>
        public int layerCount
        {
            get { return 1; }
        }

        public int parameterCount
        {
            get { return mParameters.Count; }
        }

        public AnimatorControllerParameter GetParameter(int index)
        {
            return mParameters[index];
        }

        /// <summary>
        /// Setting by name adds any unknown parameter to the list, and setting by hash stores a
        /// value for any hash. Unity instead warns and ignores a parameter that the controller does
        /// not define.
        /// </summary>
        void Set(string name, AnimatorControllerParameterType type, object value)
        {
            int hash = StringToHash(name);
            if (!mValues.ContainsKey(hash))
            {
                AnimatorControllerParameter p = new AnimatorControllerParameter();
                p.name = name;
                p.type = type;
                mParameters.Add(p);
            }
            mValues[hash] = value;
        }

        void Set(int hash, object value)
        {
            mValues[hash] = value;
        }

        T Get<T>(int hash)
        {
            object v;
            return mValues.TryGetValue(hash, out v) && v is T ? (T)v : default(T);
        }

        public void SetBool(string name, bool value)
        {
            Set(name, AnimatorControllerParameterType.Bool, value);
        }

        public void SetBool(int id, bool value)
        {
            Set(id, value);
        }

        public bool GetBool(string name)
        {
            return Get<bool>(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            return Get<bool>(id);
        }

        public void SetInteger(string name, int value)
        {
            Set(name, AnimatorControllerParameterType.Int, value);
        }

        public void SetInteger(int id, int value)
        {
            Set(id, value);
        }

        public int GetInteger(int id)
        {
            return Get<int>(id);
        }

        public void SetFloat(int id, float value)
        {
            Set(id, value);
        }

        /// <summary>
        /// The trigger stays true here, since no transition consumes it. Unity resets a trigger
        /// when a transition uses it.
        /// </summary>
        public void SetTrigger(string name)
        {
            Set(name, AnimatorControllerParameterType.Trigger, true);
        }

        public void SetTrigger(int id)
        {
            Set(id, true);
        }

        /// <summary>Records the state asked for on the layer (-1: layer 0).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        /// <summary>
        /// Unity defaults normalizedTime to negative infinity, and layer -1 there picks the first
        /// layer holding the state. This stub defaults to 0, clamps negatives to 0 and stores layer
        /// -1 under layer 0.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            AnimatorStateInfo s = new AnimatorStateInfo();
            s.mHash = stateNameHash;
            s.mNormalizedTime = normalizedTime < 0f ? 0f : normalizedTime;
            mStates[Math.Max(0, layer)] = s;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo s;
            mStates.TryGetValue(layerIndex, out s);
            return s;
        }

        /// <summary>
        /// Always empty here. Unity returns the clips the layer is playing.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }
    }

    /// <summary>Script on an animator state; the animator here plays no states, so these are never called by it.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
