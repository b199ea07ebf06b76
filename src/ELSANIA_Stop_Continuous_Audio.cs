/*
 * On entering the state, finds the RTSBaseObjectVisual above the animator and, if it has a UX
 * object, fades out that object's continuous audio. If either piece is missing, it does nothing.
 */
using EVVONEX.UX.RTS;
using UnityEngine;


public class ELSANIA_Stop_Continuous_Audio : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator,
        AnimatorStateInfo stateInfo, int layerIndex)
    {
        RTSBaseObjectVisual visual = animator.GetComponentInParent<RTSBaseObjectVisual>();
        if(visual != null)
        {
            RTSBaseObjectUX UXObject = visual.UXObject;
            if (UXObject != null)
            {
                UXObject.FadeOutContinuousAudio();
            }
        }
    }
    
}
