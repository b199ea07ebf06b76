/*
 * Passes minRotation and maxRotation to ELSANIA_Prefab.RandomRotationV once at start.
 */
using UnityEngine;

public class FX_Set_Random_Rotation : MonoBehaviour
{
    public Vector3 minRotation;
    public Vector3 maxRotation;

    void Start()
    {
        ELSANIA_Prefab.RandomRotationV(gameObject, minRotation, maxRotation);
    }
}
