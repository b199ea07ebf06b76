/*
 * On state entry, picks an FX prefab (the field, else a key lookup) and a bone, then passes them
 * to ELSANIA_Prefab.DelayedSpawn with startTime so the spawn happens later. Unlike the deep search
 * used by ELSANIA_Start_Spawn, Transform.Find with a plain name only checks direct children, and
 * Health_Offset is looked for under the parent. Any miss falls back to the animator's object.
 */
using UnityEngine;

// Time_Spawn FX



public class ELSANIA_Time_Spawn : StateMachineBehaviour {
	
	public enum Bone
	{
		origin,
		chest,
		launch,
		weapon_trail,
		Health_Offset,
		left_weapon,
		right_weapon
	};
	
	public GameObject fxPrefab;
	
	[Header ("Prefab Instance")]
	public string fxPrefabKey;
	[Tooltip("Bone or null in hierarchy of character/building prefab (if bone doesn't exist it defaults to 'Origin')")]
	public Bone bone;
	
	[Header ("Prefab Options")]
	[Tooltip("Make it child of the bone/null")]
	public bool parent;
	[Tooltip("Retain XYZ rotation of prefab")]
	public bool ignoreRotation;
	[Tooltip("Ignore Y axis position of bone")]
	public bool constrainToFloor;
	
	[Header ("Time Options")]	
	[Tooltip("Time to spawn")]
	public float startTime;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (animator == null) { return; }
		
		GameObject thisPrefab = fxPrefab != null ? fxPrefab : ELSANIA_Prefab.GetFXPrefab(animator, fxPrefabKey);
		if (thisPrefab == null) { return; }
		
		GameObject thisBone = null;
		
		switch (bone)
		{
		case Bone.origin:
			thisBone = animator.gameObject;
			break;
		case Bone.Health_Offset:
			Transform wobject = animator.gameObject.transform.parent.Find(bone.ToString());
			if (wobject != null) {
				thisBone = wobject.gameObject;
			} else {
				thisBone = animator.gameObject;
			}
			break;
		default:
			Transform robject = animator.gameObject.transform.Find(bone.ToString());
			if (robject != null) {
				thisBone = robject.gameObject;
			} else {
				thisBone = animator.gameObject;
			}
			break;
		}
		
		ELSANIA_Prefab.DelayedSpawn(startTime, thisPrefab, thisBone, parent, ignoreRotation, constrainToFloor);
	}
}
