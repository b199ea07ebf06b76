/*
 * On each entry, finds a bone by its enum name, searching down from the animator's parent. The
 * update then flips that bone's active flag a single time, once playback passes the start
 * percentage. The modified flag is reset on entry and set after the flip, so the change happens
 * once per entry.
 */
using UnityEngine;
using System;

// Active/Deactive bone

public class ELSANIA_Set_Status : StateMachineBehaviour {
	
	public enum Bone
	{
		origin,
		chest,
		launch,
		weapon_trail,
		Health_Offset,
		left_weapon,
		right_weapon,
		squad,
		props
	};
	
	public enum SetStatus
	{
		Activate,
		Deactivate
	};
	
	[Tooltip("Bone or null in hierarchy of character/building prefab (if bone doesn't exist it defaults to 'Origin')")]
	public Bone bone;
	[Tooltip("Percentage of the current animation")]
	[Range(1, 100)]
	public float startTime;

	public SetStatus status;
	private float time;
	private GameObject thisBone;
	private bool modified;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// Converts the percentage to normalized time: startTime 50 gives 0.5, so the flip happens
		// halfway through the state.
		time = startTime * 0.01f;
		modified = false;
		
		if (animator == null) { return; }
		
		Transform wobject = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform.parent, bone.ToString());
		if (wobject != null) {
			thisBone = wobject.gameObject;
		} else {
			return;
		}
	}
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// Normalized time keeps growing past 1 on looping states, so a looping state still flips
		// only once per entry.
		if (thisBone != null && !modified && stateInfo.normalizedTime >= time)
		{
			switch (status)
			{
				case SetStatus.Activate:
					thisBone.SetActive(true);
					break;
				case SetStatus.Deactivate:
					thisBone.SetActive(false);
					break;
			}
			modified = true;
		}
	}
}
