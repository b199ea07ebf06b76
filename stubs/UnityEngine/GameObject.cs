// Stands in for the Unity engine: GameObject, the holder of components with its active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An object in the scene: a Transform plus a list of components, active or not.</summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> mComponents = new List<Component>();
        [NonSerialized] bool mActiveSelf = true;
        [NonSerialized] Transform mTransform;
        [NonSerialized] readonly bool mAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, bool active) : this(name, active, false)
        {
        }

        /// <summary>
        /// An asset object (a loaded prefab) is not in the scene: the frame loop doesn't hold it, so it is
        /// never updated, found or reset, and it is never active in the hierarchy.
        /// </summary>
        GameObject(string name, bool active, bool asset)
        {
            this.name = name;
            mActiveSelf = active;
            mAsset = asset;
            // Every object gets a RectTransform, so UI code finds one whatever the object was made from.
            mTransform = new RectTransform();
            Attach(mTransform);
            if (!asset)
            {
                EngineLoop.Register(this);
            }
        }

        /// <summary>A prefab asset with only its Transform; Instantiate makes scene objects from it.</summary>
        internal static GameObject CreateAsset(string name)
        {
            return new GameObject(name, true, true);
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, unlike Unity, which rejects a layer outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is stored, so an undefined tag is kept here, unlike Unity, which throws when
        /// a tag that is not in its tag list is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (mDestroyed || !mActiveSelf || mAsset)
                {
                    return false;
                }
                Transform p = mTransform.mParent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Activates or deactivates the object; behaviours below get OnEnable/OnDisable.</summary>
        public void SetActive(bool value)
        {
            if (mActiveSelf == value || mDestroyed)
            {
                return;
            }
            mActiveSelf = value;
            Refresh();
        }

        internal void Attach(Component c)
        {
            c.mGameObject = this;
            mComponents.Add(c);
        }

        /// <summary>Brings the lifecycle of every behaviour in this subtree in line with its active state.</summary>
        internal void Refresh()
        {
            if (EngineLoop.sSuspend > 0 || mDestroyed)
            {
                return;
            }
            foreach (Component c in mComponents.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !c.mDestroyed && !mDestroyed)
                {
                    b.Sync();
                }
            }
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                child.gameObject.Refresh();
            }
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return mTransform;
            }
            // Components a [RequireComponent] names come first, as Unity adds them.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only m_Type0 is read, so a second or third type named in the same
                // [RequireComponent] is not added here, unlike Unity, which adds every type the
                // attribute names.
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                {
                    AddComponent(req.m_Type0);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                b.Sync();
            }
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c) && !c.mDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in mComponents)
            {
                if (c.GetType().Name == type && !c.mDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(typeof(T), list, false, true);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            Collect(type, list, false, true);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                Component c = GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            foreach (Transform child in mTransform.mChildren)
            {
                Component c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(typeof(T), list, includeInactive);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            CollectInChildren(type, list, includeInactive);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            CollectInChildren(typeof(T), result, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                GameObject go = t.gameObject;
                if (go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                t.gameObject.Collect(typeof(T), list, false, includeInactive);
            }
            return list.ToArray();
        }

        internal void Collect<T>(Type type, List<T> list, bool recurse, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                foreach (Component c in mComponents)
                {
                    if (type.IsInstanceOfType(c) && !c.mDestroyed)
                    {
                        list.Add((T)(object)c);
                    }
                }
            }
            if (recurse)
            {
                foreach (Transform child in mTransform.mChildren)
                {
                    child.gameObject.Collect(type, list, true, includeInactive);
                }
            }
        }

        void CollectInChildren<T>(Type type, List<T> list, bool includeInactive)
        {
            Collect(type, list, true, includeInactive);
        }

        /// <summary>The first active object with this name (or path "a/b").</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (go.transform.mParent != null || !go.activeInHierarchy)
                {
                    continue;
                }
                GameObject found = FindBelow(go, parts, 0);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static GameObject FindBelow(GameObject go, string[] parts, int index)
        {
            if (!go.activeInHierarchy)
            {
                return null;
            }
            if (go.name == parts[index])
            {
                if (index == parts.Length - 1)
                {
                    return go;
                }
                foreach (Transform child in go.transform.mChildren)
                {
                    GameObject f = FindBelow(child.gameObject, parts, index + 1);
                    if (f != null)
                    {
                        return f;
                    }
                }
            }
            if (index == 0 && parts.Length == 1)
            {
                foreach (Transform child in go.transform.mChildren)
                {
                    GameObject f = FindBelow(child.gameObject, parts, 0);
                    if (f != null)
                    {
                        return f;
                    }
                }
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (mDestroyed)
            {
                return;
            }
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            for (int i = mComponents.Count - 1; i >= 0; i--)
            {
                Component c = mComponents[i];
                if (!(c is Transform))
                {
                    c.DestroyNow();
                }
            }
            mTransform.Detach();
            mTransform.mDestroyed = true;
            mDestroyed = true;
            EngineLoop.Unregister(this);
        }
    }
}
