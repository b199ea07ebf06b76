/*
 * On state entry, passes SetMode to the FX_Transform on the animator's own object, and does
 * nothing if the animator or that component is missing.
 */
using UnityEngine;

public class ELSANIA_Transform : StateMachineBehaviour {
	
	public FX_Transform.Mode SetMode;
	private FX_Transform _Component;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (animator == null) { return; }
		
		_Component = animator.gameObject.GetComponent<FX_Transform>();
		if (_Component == null) { return; }
		
		_Component.SetMode(SetMode);
	}
}
