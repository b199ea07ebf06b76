/*
 * Works like the bone toggle but acts on the first child of the found bone, not on the bone
 * itself. Entry resolves the bone from the animator's parent and caches child 0 in thisObject.
 * Each update toggles that child once per entry, after normalized time reaches the start
 * percentage.
 */
using UnityEngine;
using System;

// Active/Deactivate First Child

public class ELSANIA_Set_Status_Child : StateMachineBehaviour {
	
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
	private GameObject thisObject;
	private bool modified;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// For example, startTime 25 gives 0.25, so the child is toggled a quarter of the way
		// through the state.
		time = startTime * 0.01f;
		modified = false;
		
		if (animator == null) { return; }
		
		// The search starts at the parent, the same way ELSANIA_Set_Status does it.
		Transform wobject = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform.parent, bone.ToString());
		if (wobject != null) {
			thisBone = wobject.gameObject;
		} else {
			return;
		}
		
		// A bone without children leaves thisObject unchanged; on a first entry it stays null and
		// the update does nothing.
		if (thisBone.transform.childCount > 0)
		{
			thisObject = thisBone.transform.GetChild(0).gameObject;
		}
	}
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// The check is on thisObject rather than thisBone, because only the child is ever toggled.
		if (thisObject != null && !modified && stateInfo.normalizedTime >= time)
		{
			switch (status)
			{
				case SetStatus.Activate:
					thisObject.SetActive(true);
					break;
				case SetStatus.Deactivate:
					thisObject.SetActive(false);
					break;
			}
			modified = true;
		}
	}
}
