/*
 * On entering the state, waits delay seconds and then tweens either the animator's own object or
 * its parent to position Y moveY over moveTime. It can also tween the object's local rotation to
 * rotateTo over the same time.
 */
using UnityEngine;

public class ELSANIA_MoveY : StateMachineBehaviour
{
    public float moveY;
    [Tooltip("In seconds"), Range(0f, 5f)]
    public float moveTime;
    public float delay;
    public bool OnlyAnimatorChildren;
    public bool rotate;
    public Vector3 rotateTo;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject _moveObject = null;
        // OnlyAnimatorChildren picks the animator's own object; otherwise the object must have a
        // parent, which is captured before the delay.
        if (OnlyAnimatorChildren)
        {
            _moveObject = animator.gameObject;
        }
        else
        {
            _moveObject = animator.gameObject.transform.parent.gameObject;
        }

        LeanTween.delayedCall(delay, f => {

            if (this == null || _moveObject == null) return; //If not active, then it doesn't make sense to process this delayed call

            if (animator == null)//Can be destroyed in the meantime
                return;

            LeanTween.moveY(_moveObject, moveY, moveTime);
            if (rotate)
            {
                // Uses moveTime as well, so the rotation and the move finish together.
                LeanTween.rotateLocal(_moveObject, rotateTo, moveTime);
            }

        });
    }
}
