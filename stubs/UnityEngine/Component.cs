// Stands in for the Unity engine: Component, Behaviour and MonoBehaviour (lifecycle messages, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject mGameObject;

        public GameObject gameObject
        {
            get { return mGameObject; }
        }

        public Transform transform
        {
            get { return mGameObject != null ? mGameObject.transform : null; }
        }

        public string tag
        {
            get { return mGameObject.tag; }
            set { mGameObject.tag = value; }
        }

        internal override string GetName()
        {
            return mGameObject != null ? mGameObject.name : base.GetName();
        }

        internal override void SetName(string value)
        {
            if (mGameObject != null)
            {
                mGameObject.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public Component GetComponent(Type type)
        {
            return mGameObject.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        /// <summary>The component whose class has this name, as GameObject.GetComponent(string).</summary>
        public Component GetComponent(string type)
        {
            return mGameObject.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            return mGameObject.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return mGameObject.GetComponents<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return mGameObject.GetComponents(type);
        }

        public T GetComponentInChildren<T>()
        {
            return mGameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return mGameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return mGameObject.GetComponentInChildren(type);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return mGameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return mGameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return mGameObject.GetComponentsInChildren(type, includeInactive);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            mGameObject.GetComponentsInChildren(includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            return mGameObject.GetComponentInParent<T>();
        }

        public Component GetComponentInParent(Type type)
        {
            return mGameObject.GetComponentInParent(type);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return mGameObject.GetComponentsInParent<T>(includeInactive);
        }

        internal override void DestroyNow()
        {
            if (mDestroyed)
            {
                return;
            }
            // Unity refuses to destroy a Transform on its own and logs an error, leaving it in
            // place; this stub destroys the whole GameObject instead.
            if (this is Transform)
            {
                // Destroying a Transform is not allowed in Unity; it goes with its GameObject.
                mGameObject.DestroyNow();
                return;
            }
            OnDestroying();
            mDestroyed = true;
            if (mGameObject != null)
            {
                mGameObject.mComponents.Remove(this);
            }
        }

        internal virtual void OnDestroying()
        {
        }
    }

    /// <summary>A component that can be switched on and off.</summary>
    public class Behaviour : Component
    {
        internal bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value)
                {
                    return;
                }
                mEnabled = value;
                MonoBehaviour b = this as MonoBehaviour;
                if (b != null)
                {
                    b.Sync();
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return mEnabled && !mDestroyed && mGameObject != null && mGameObject.activeInHierarchy; }
        }
    }

    /// <summary>A script: receives Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy by name, runs coroutines and Invokes.</summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool mAwoken;
        [NonSerialized] internal bool mSignaled;
        [NonSerialized] internal bool mStarted;

        static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + ":" + name;
            MethodInfo found;
            if (sMethods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == 0 && !m.IsAbstract)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            sMethods[key] = found;
            return found;
        }

        /// <summary>Calls a message method by name if the script has one; exceptions are logged, as Unity does.</summary>
        internal object CallByName(string method)
        {
            MethodInfo m = FindMethod(GetType(), method);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal bool HasMessage(string method)
        {
            return FindMethod(GetType(), method) != null;
        }

        /// <summary>Calls Awake, OnEnable or OnDisable as the object's active state and enabled flag now require.</summary>
        internal void Sync()
        {
            if (EngineLoop.sSuspend > 0 || mDestroyed || mGameObject == null || mGameObject.mDestroyed)
            {
                return;
            }
            bool active = mGameObject.activeInHierarchy;
            if (active && !mAwoken)
            {
                mAwoken = true;
                CallByName("Awake");
                if (mDestroyed || mGameObject.mDestroyed)
                {
                    return;
                }
                active = mGameObject.activeInHierarchy;
            }
            bool on = active && mEnabled;
            if (on && !mSignaled)
            {
                mSignaled = true;
                CallByName("OnEnable");
            }
            else if (!on && mSignaled)
            {
                mSignaled = false;
                CallByName("OnDisable");
            }
            if (!active)
            {
                StopAllCoroutines();
            }
        }

        /// <summary>Runs Start once, before the behaviour's first Update.</summary>
        internal void RunStart()
        {
            mStarted = true;
            object r = CallByName("Start");
            IEnumerator routine = r as IEnumerator;
            if (routine != null)
            {
                StartCoroutine(routine);
            }
        }

        internal override void OnDestroying()
        {
            if (mSignaled)
            {
                mSignaled = false;
                CallByName("OnDisable");
            }
            if (mAwoken)
            {
                CallByName("OnDestroy");
            }
            StopAllCoroutines();
            CancelInvoke();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (mDestroyed || mGameObject == null || !mGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            EngineLoop.sCoroutines.Add(c);
            c.Advance();
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = null;
            for (Type t = GetType(); t != null && m == null; t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == methodName && mi.GetParameters().Length == (value == null ? 0 : 1))
                    {
                        m = mi;
                        break;
                    }
                }
            }
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)m.Invoke(this, value == null ? null : new object[] { value });
            Coroutine c = StartCoroutine(routine);
            if (c != null)
            {
                c.mMethodName = methodName;
            }
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.mOwner, this))
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineLoop.sCoroutines.ToArray())
            {
                if (ReferenceEquals(c.mOwner, this) && c.mRoot == routine)
                {
                    c.Stop();
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in EngineLoop.sCoroutines.ToArray())
            {
                if (ReferenceEquals(c.mOwner, this) && c.mMethodName == methodName)
                {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.sCoroutines.ToArray())
            {
                if (ReferenceEquals(c.mOwner, this))
                {
                    c.Stop();
                }
            }
        }

        /// <summary>Calls the named method after time seconds.</summary>
        public void Invoke(string methodName, float time)
        {
            EngineLoop.sInvokes.Add(new EngineLoop.InvokeEntry(this, methodName, Time.time + time, -1f));
        }

        /// <summary>Calls the named method after time seconds, then every repeatRate seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // In this stub a repeatRate of zero or less gives a single call, because RunInvokes
            // repeats an entry only when Repeat is above zero. Unity instead rejects a repeat rate
            // that small with an error.
            EngineLoop.sInvokes.Add(new EngineLoop.InvokeEntry(this, methodName, Time.time + time, repeatRate));
        }

        public void CancelInvoke()
        {
            EngineLoop.sInvokes.RemoveAll(e => ReferenceEquals(e.Owner, this));
        }

        public void CancelInvoke(string methodName)
        {
            EngineLoop.sInvokes.RemoveAll(e => ReferenceEquals(e.Owner, this) && e.Method == methodName);
        }

        public bool IsInvoking()
        {
            return EngineLoop.sInvokes.Exists(e => ReferenceEquals(e.Owner, this));
        }

        public bool IsInvoking(string methodName)
        {
            return EngineLoop.sInvokes.Exists(e => ReferenceEquals(e.Owner, this) && e.Method == methodName);
        }
    }
}
