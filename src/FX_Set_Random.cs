/*
 * Passes the size, position and rotation ranges to ELSANIA_Prefab helpers once in Start, in that
 * order.
 */
using UnityEngine;

public class FX_Set_Random : MonoBehaviour
{
    public Vector3 minPosition;
    public Vector3 maxPosition;
    public Vector3 minRotation;
    public Vector3 maxRotation;
    public Vector3 minSize;
    public Vector3 maxSize;

    void Start()
    {
        ELSANIA_Prefab.RandomSizeV(gameObject, minSize, maxSize);

        ELSANIA_Prefab.RandomPositionV(gameObject, minPosition, maxPosition);

        ELSANIA_Prefab.RandomRotationV(gameObject, minRotation, maxRotation);
    }
}
