/*
 * Clears the trail on enable, then checks once whether its first point rounds to zero on any axis
 * and, if so, clears it again.
 */
using UnityEngine;

public class FX_TrailRenderer : MonoBehaviour
{
    public TrailRenderer Trail;
    private bool _CheckFirstPos;

    void OnEnable()
    {
        _CheckFirstPos = false;

        if(Trail == null) { return; }

        Trail.Clear();
    }

    void Update()
    {
        if(!_CheckFirstPos) { CheckPosition(); }
    }

    void CheckPosition()
    {
        if(Trail == null || Trail.positionCount <= 0) { return; }

        Vector3 pos = Trail.GetPosition(0);

        // E.g. a first point of (0.4, 5, 3) rounds x to 0 and is cleared, while (2, 5, 3) is kept.
        if(Mathf.Round(pos.x) == 0f || Mathf.Round(pos.y) == 0f || Mathf.Round(pos.z) == 0f)
        {
            Trail.Clear();
        }

        _CheckFirstPos = true;
    }
}
