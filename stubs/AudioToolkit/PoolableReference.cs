// Stand-in for the Audio Toolkit's PoolableReference<T>: a reference to a pooled object that reads as
// null once the object is gone.
using UnityEngine;

/// <summary>
/// Holds an object and gives null once it has been destroyed.
/// </summary>
public class PoolableReference<T> where T : Component
{
    private T mObject;

    public PoolableReference()
    {
    }

    /// <summary>The object, or null if none was set or it has been destroyed.</summary>
    public T Get()
    {
        return mObject != null ? mObject : null;
    }

    public void Set(T obj)
    {
        mObject = obj;
    }
}
