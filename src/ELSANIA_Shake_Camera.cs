/*
 * Shakes the active terrain camera after a delay by moving it each frame to a random point within
 * shakeMagnitude of the position captured on entry, and puts it back there once the shake runs
 * out. Entry resets both countdowns. The update first runs down curDelay in real seconds, then
 * curDuration scaled by decreaseFactor.
 */
using UnityEngine;
using System;


// Shakes camera

public class ELSANIA_Shake_Camera : StateMachineBehaviour {
	
	public Transform camTransform;
    public float Delay;
	public float shakeDuration;
	public float shakeMagnitude;
	public float decreaseFactor = 1.0f;
	
	private float curDelay;
	private float curDuration;
	private Vector3 originalPos;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		camTransform = EVVONEX.Anvil.Anvil.ActiveUX.TerrainVisual.ActiveCamera.transform;
		originalPos = camTransform.localPosition;
		curDelay = Delay;
		curDuration = shakeDuration;
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

	}
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		base.OnStateUpdate (animator, stateInfo, layerIndex);
		
		// curDelay only reaches exactly zero through the clamp below. Once it drops under zero, it
		// is set to 0 on the next frame and shaking starts on the frame after; a Delay of 0 shakes
		// at once.
		if (curDelay == 0.0f)
		{
			if (curDuration > 0.0f) {
				camTransform.localPosition = originalPos + UnityEngine.Random.insideUnitSphere * shakeMagnitude;
				curDuration -= Time.deltaTime * decreaseFactor;
			}
			else
			{
				curDuration = 0.0f;
				camTransform.localPosition = originalPos;
			}
		} else
		if (curDelay > 0.0f)
		{
			curDelay -= Time.deltaTime;
		}
		else
		{
			curDelay = 0.0f;
		}
	}
}
