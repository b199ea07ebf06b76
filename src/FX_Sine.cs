using UnityEngine;

/// <summary>
/// Passes magnitude and time to ELSANIA_Prefab.MoveSine once at start.
/// </summary>
public class FX_Sine : MonoBehaviour
{
    public float magnitude;
    public float time;

    void Start()
    {
        ELSANIA_Prefab.MoveSine(gameObject, magnitude, time);
    }
}
