/*
 * Once per entry, when normalized time reaches startTime percent, asks the BFAnimationListener
 * found from the animator's object to spawn projectile number projectileNumber.
 */
using UnityEngine;
using System;

public class ELSANIA_Spawn_Projectile : StateMachineBehaviour {

	[Range(1, 100)]
	public float startTime;
	public int projectileNumber;

	private float time;
	private bool spawned;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// startTime 60 gives 0.6, so the projectile spawns at 60% of the state.
		time = startTime * 0.01f;
		spawned = false;
		
		if (animator == null) { return; }

	}
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (!spawned && stateInfo.normalizedTime >= time)
		{
			BFAnimationListener objectUXSpawner = animator.gameObject.FindComponent<BFAnimationListener>();
			objectUXSpawner.SpawnProjectile(projectileNumber);
			spawned = true;
		}
	}
}
