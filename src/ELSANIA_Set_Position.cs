/*
 * On entering the state, moves the animator's object or its parent once, with no tween. localMove
 * adds movePosition to the current local position; otherwise movePosition becomes the local
 * position.
 */
using UnityEngine;

public class ELSANIA_Set_Position : StateMachineBehaviour
{
    public bool OnlyAnimatorChildren;
    public bool localMove;
    public Vector3 movePosition = Vector3.zero;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject obj;
        if (OnlyAnimatorChildren)
        {
            obj = animator.gameObject;
        }
        else
        {
            obj = animator.gameObject.transform.parent.gameObject;
        }

        if (localMove)
        {
            // Applied on every entry, so the offsets add up; for example, (0,1,0) applied twice
            // raises the object by 2.
            obj.transform.localPosition = obj.transform.localPosition + movePosition;
        }
        else
        {
            obj.transform.localPosition = movePosition;
        }
    }
}
