/*
 * Passes minSize and maxSize to ELSANIA_Prefab.RandomSize once at start.
 */
using UnityEngine;

public class FX_Set_Random_Size : MonoBehaviour
{
    public float minSize;
    public float maxSize;

	void Start ()
    {
        ELSANIA_Prefab.RandomSize(gameObject, minSize, maxSize);
	}
}
