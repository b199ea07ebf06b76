/*
 * On entering the state, sets the local scale to scaleTo (zero by default): on the animator's own
 * object when OnlyAnimatorChildren is true, otherwise on its parent, which must then exist.
 */
using UnityEngine;

public class ELSANIA_Set_Scale : StateMachineBehaviour {
	
	public bool OnlyAnimatorChildren;
	public Vector3 scaleTo = Vector3.zero;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		GameObject goToScale;
		if (OnlyAnimatorChildren) {
			goToScale = animator.gameObject;
		} else {
			goToScale = animator.gameObject.transform.parent.gameObject;	
		}
		goToScale.transform.localScale = scaleTo;
	}
}
