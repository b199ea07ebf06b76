/*
 * Destroys the whole animated GameObject as soon as the state is entered.
 */
using UnityEngine;

public class ELSANIA_Destroy : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null) { return; }

        Destroy(animator.gameObject);
    }
}
