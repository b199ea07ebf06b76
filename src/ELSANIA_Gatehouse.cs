/*
 * On state entry, opens or closes one gate of a gatehouse, as the Open flag says, through the
 * GatehouseUX component on the animator's parent.
 */
using UnityEngine;

public class ELSANIA_Gatehouse : StateMachineBehaviour
{
    public enum Gates { North, South, East, West, All }

    public Gates Gate;
    public bool Open;

    private GatehouseUX ux;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null) { return; }

        // The component is looked up once and cached on this behaviour; if it is missing, the
        // lookup repeats on the next entry.
        if (ux == null)
        {
            ux = animator.transform.parent.GetComponent<GatehouseUX>();

            if (ux == null) { return; }
        }

        switch (Gate)
        {
            case Gates.North:
                {
                    ux.OpenNorthGate(Open);
                    break;
                }
            case Gates.South:
                {
                    ux.OpenSouthGate(Open);
                    break;
                }
            case Gates.East:
                {
                    ux.OpenEastGate(Open);
                    break;
                }
            case Gates.West:
                {
                    ux.OpenWestGate(Open);
                    break;
                }
        }
    }
}
