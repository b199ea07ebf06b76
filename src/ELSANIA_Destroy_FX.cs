/*
 * On state entry, destroys each direct child of the animated object whose name contains 'FX_';
 * deeper descendants are not checked.
 */
using UnityEngine;

public class ELSANIA_Destroy_FX : StateMachineBehaviour {
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        foreach (Transform child in animator.gameObject.transform) {
            if (child.name.Contains("FX_")) {
                Destroy(child.gameObject);
            }
        }
    }
}
