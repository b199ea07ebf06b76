/*
 * Copies follow's position, rotation or both onto this object every frame, each with its own
 * offset.
 */
using UnityEngine;

public class FX_Transform_Follower : MonoBehaviour
{
    public GameObject follow;
    public bool position;
    public bool constrainToFloor;
    public bool rotation;
    public Vector3 offsetPosition;
    public Vector3 offsetRotation;

    private Vector3 newPosition;

    void Update()
    {
        if (position)
        {
            // The offset is in follow's local space, so it turns and scales with follow.
            newPosition = follow.transform.TransformPoint(Vector3.zero + offsetPosition);
            if (constrainToFloor)
            {
                // Fixed world height used for floor placement.
                newPosition.y = 8.25f;
            }
            transform.position = newPosition;
        }

        if (rotation)
        {
            transform.eulerAngles = follow.transform.eulerAngles + offsetRotation;
        }
    }
}
