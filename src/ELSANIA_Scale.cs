/*
 * After delay seconds from state entry, tweens the scale of the animator's object, or of its
 * parent, to scaleTo over scaleTime. scaleTo defaults to zero, which shrinks the object away.
 */
using UnityEngine;

public class ELSANIA_Scale : StateMachineBehaviour
{
    [Tooltip("In seconds"), Range(0f, 5f)]
    public float scaleTime;
    public float delay;
    public bool OnlyAnimatorChildren;
    public bool rotate;
    public Vector3 rotateTo;
    public Vector3 scaleTo = Vector3.zero;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject obj;
        if (OnlyAnimatorChildren)
        {
            obj = animator.gameObject;
        }
        else
        {
            // Parent mode needs the animator's object to have a parent, which is captured before
            // the delay.
            obj = animator.gameObject.transform.parent.gameObject;
        }
        
        LeanTween.delayedCall(delay, f =>{ 

                if (animator == null)//Can be destroyed in the meantime
                    return;

                LeanTween.scale(obj, scaleTo, scaleTime);
        });
    }
}
