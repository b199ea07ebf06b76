/*
 * Fires the animator trigger named by parameter, either after delay seconds through a LeanTween
 * delayed call or once normalized time reaches delay percent. The target is the state's own
 * animator or, with child set, the first Animator found under its first child. SetTrigger only
 * fires on an animator that is active and enabled.
 */
using UnityEngine;
using System;

// Trigger started automatically when entering animation state
			

public class ELSANIA_Set_Trigger : StateMachineBehaviour {
	
	public string parameter;
	
	[Range(0, 100)]
	public float delay;
	public bool inSeconds;
	
	private float time;
	private bool set;
	private bool paramExists;
	
	public bool child;
	private Animator anim;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		
		if (animator == null || string.IsNullOrEmpty(parameter)) { return; }
		
		// In percent mode, delay 40 becomes 0.4 of the state. In seconds mode this value is unused
		// and the raw delay goes to LeanTween.
		time = delay * 0.01f;
		set = false;
		
		if (child && animator.transform.childCount > 0)
		{
			Transform tr = animator.transform.GetChild(0);
			if (tr == null) { return; }

			anim = tr.gameObject.GetComponentInChildren<Animator>();
		} else {
			anim = animator;
		}
		
		if (inSeconds)
		{
			LeanTween.delayedCall(delay, SetTrigger);
		}
	}
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		
		// Seconds mode is fully handled by the delayed call scheduled on entry.
		if (inSeconds) { return; }
		
		if (animator == null || string.IsNullOrEmpty(parameter) || anim == null) { return; }
		
		if (!set && stateInfo.normalizedTime >= time)
		{			
			SetTrigger();
			set = true;
		}
	}
	
	private void SetTrigger()
	{
		if (anim != null && anim.isActiveAndEnabled) {
			anim.SetTrigger(parameter);
		}
	}
}
