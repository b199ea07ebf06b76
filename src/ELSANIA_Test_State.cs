/*
 * Each message is skipped when it is null or empty, so an unset field writes nothing to the Unity
 * console.
 */
using UnityEngine;


// Logs messages when the animation state starts and ends

public class ELSANIA_Test_State : StateMachineBehaviour {

	[Tooltip("Message displayed at start of animation")]
	public string startMessage;
	[Tooltip("Message displayed at end of animation")]
	public string exitMessage;
	
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (!string.IsNullOrEmpty(startMessage))
		{
			Debug.Log (startMessage);
		}
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (!string.IsNullOrEmpty(exitMessage))
		{
			Debug.Log (exitMessage);
		}
	}
}
