/*
 * Stops every particle system on the animator's object and all its descendants when the state is
 * entered.
 */
using UnityEngine;

public class ELSANIA_Stop_Emission : StateMachineBehaviour {

	private Material originalMat;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		ParticleSystem[] systems = animator.gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in systems)
			{
				// With the default stop behaviour this also clears particles that are still alive.
				ps.Stop(true);
			}
	}
}
