/*
 * On state entry, copies speed onto the first FX_Rotate found on the animator's object or its
 * children, if there is one.
 */
using UnityEngine;

public class ELSANIA_Turret : StateMachineBehaviour {

	public float speed;
	private FX_Rotate turret;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (animator == null) { return; }
		
		turret = animator.gameObject.GetComponentInChildren<FX_Rotate>();
		if (turret == null) { return; }
		
		turret.speed = speed;
	}
}
