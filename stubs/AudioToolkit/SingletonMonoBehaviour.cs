// Stand-in for the Audio Toolkit's SingletonMonoBehaviour<T>: the one live behaviour of a type.
using UnityEngine;

/// <summary>
/// Finds the scene's one behaviour of type T; null while none exists.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T sInstance;

    /// <summary>The live instance, or null when there is none.</summary>
    public static T Instance
    {
        get
        {
            if (sInstance == null)
            {
                sInstance = FindObjectOfType<T>();
            }
            return sInstance;
        }
    }

    /// <summary>The live instance if one exists, else null.</summary>
    public static T DoesInstanceExist()
    {
        return Instance;
    }
}
