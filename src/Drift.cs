/*
 * Moves the object each frame by Direction units per second, along local or world axes according
 * to Space.
 */
using UnityEngine;

public class Drift : MonoBehaviour
{
    public Vector3 Direction;
    public Space Space;
    private Transform transformCache;

    private void Awake()
    {
        transformCache = transform;
    }

    private void Update()
    {
        transformCache.Translate(Time.deltaTime * Direction, Space);
    }
}
