// Stands in for the Unity engine: UnityEngine.Events (UnityEvent, UnityAction) with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>When a listener set in an editor is called.</summary>
    public enum UnityEventCallState
    {
        Off,
        EditorAndRuntime,
        RuntimeOnly
    }

    /// <summary>Base of the events: the listener list. No listeners are set in an editor here, so there are no persistent ones.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> mListeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            mListeners.Clear();
        }

        public int GetPersistentEventCount()
        {
            return 0;
        }

        public Object GetPersistentTarget(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public string GetPersistentMethodName(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        protected void AddDelegate(Delegate d)
        {
            if (d != null)
            {
                mListeners.Add(d);
            }
        }

        protected void RemoveDelegate(Delegate d)
        {
            mListeners.Remove(d);
        }

        protected Delegate[] Snapshot()
        {
            return mListeners.ToArray();
        }
    }

    /// <summary>An event without arguments (Button.onClick).</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveDelegate(call);
        }

        /// <summary>Calls every listener in the order added.</summary>
        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    /// <summary>An event with one argument (Slider.onValueChanged).</summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
