/*
 * Spawns or reuses an FX prefab on a chosen bone when the state is entered, and deals with it on
 * exit. Entry takes the prefab from fxPrefab or else looks it up by fxPrefabKey. It resolves a
 * bone by enum or custom name, using the animator's object as the fallback, and can swap in
 * another scene object. It then reactivates an existing clone under that bone or spawns a new one,
 * and can set its radius. fxSystems is filled by StopEmission and replayed by StartEmission when a
 * clone is reused.
 */
using UnityEngine;
using System;

// Start FX prefab

public class ELSANIA_Start_Spawn : StateMachineBehaviour {
	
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
		head,
		custom
	};

	public enum OtherObject
	{
		rubble,
        temple,
        custom
	};
	
	public enum OnExit
	{
		keep,
		deactivate,
		destroy,
		stopEmission
	};
	
	public enum SetScale
	{
		fromAbility,
		custom
	}

	public GameObject fxPrefab;
	
	[Header ("Prefab Instance")]
	[Tooltip("Name of FX field to use for the spawned prefab")]
	public string fxPrefabKey;
	[Tooltip("Bone or null in hierarchy of character/building prefab (if bone doesn't exist it defaults to 'Origin')")]
	public Bone bone;
	public string customBone;
	
	[Header ("Prefab Options")]
	[Tooltip("Transform it to child of bone/null")]
	public bool parent;
	[Tooltip("Don't instantiate if FX prefab already exists in bone")]
	public bool uniqueFX;
	[Tooltip("Use ability protodata to scale prefab")]
	public bool radiusScale;
	public SetScale setScale;
	public float customRadius;
	[Tooltip("Retain original XYZ rotation of prefab")]
	public bool ignoreRotation;
	[Tooltip("Ignore Y axis position of bone")]
	public bool constrainToFloor;
	[Tooltip("On machine state exit Keep prefab (self managing or continuous FX), Destroy (one-off FX) or Deactivate (repeated use FX)")]
	public OnExit onExit;
	[Tooltip("Only spawn this FX object in Battle Mode")]
	public bool battleModeOnly;

	[Tooltip("Spawn on object other than the animator")]
	public bool spawnOnOtherObject;
	[Tooltip("Other object to spawn FX on")]
	public OtherObject otherObject;
	public string customObject;

	private GameObject thisBone;
	private GameObject fxInstance;
	private ParticleSystem[] fxSystems;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

		if (battleModeOnly)
        {

            // Returns unless the active UX is the RTS battle mode UX.
            if (EVVONEX.Anvil.Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBattleModeUX == null) { return; }

        }

		if (animator.gameObject == null) { return; }

		GameObject thisPrefab = fxPrefab != null ? fxPrefab : ELSANIA_Prefab.GetFXPrefab(animator, fxPrefabKey);
		if (thisPrefab == null) { return; }
				
		// Origin uses the animator's object directly. Health_Offset is searched from the parent,
		// and the other bones from the animator's own transform; any miss falls back to the
		// animator's object.
		switch (bone)
		{
			case Bone.origin:
				thisBone = animator.gameObject;
				break;
			case Bone.Health_Offset:
				Transform wobject = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform.parent, bone.ToString());
				if (wobject != null) {
					thisBone = wobject.gameObject;
				} else {
					thisBone = animator.gameObject;
				}
				break;
			case Bone.custom:

				// An empty customBone still goes on to the search below, and the search result or
				// the animator fallback decides thisBone.
				if (string.IsNullOrEmpty(customBone))
				{
					thisBone = animator.gameObject;
				}

				Transform cobject = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform, customBone);
				if (cobject != null)
				{
					thisBone = cobject.gameObject;
				} else
				{
					thisBone = animator.gameObject;					
				}

				break;
			default:
				Transform robject = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform, bone.ToString());
				if (robject != null) {
					thisBone = robject.gameObject;
				} else {
					thisBone = animator.gameObject;
				}
				break;
		}

		if (spawnOnOtherObject)
		{
			switch(otherObject)
			{
				case OtherObject.rubble:
					// Rubble is found by scene-wide name, as the parent's name plus "_Rubble". The
					// temple case, and the custom case without a name, keep the bone chosen above.
					thisBone = GameObject.Find (animator.transform.parent.name + "_Rubble");
					break;
                case OtherObject.temple:
                    break;
				case OtherObject.custom:
					if (!string.IsNullOrEmpty(customObject)) { thisBone = GameObject.Find (customObject); }
					break;
				default:
					thisBone = GameObject.Find (otherObject.ToString ());
					break;
			}

			// A lookup that finds nothing stops the spawn here; only the rubble case logs the name
			// it tried.
			if (thisBone == null)
			{
				if (otherObject == OtherObject.rubble) {
					Debug.Log(thisPrefab+"Cannot find: "+animator.transform.parent.name+"_Rubble");
				}
				return;
			}
		}
		
					
		// Looks for the prefab name plus "(Clone)", which is the default name Unity's Instantiate
		// gives a copy.
		Transform fxFind = ELSANIA_Prefab.FindDeepChild(thisBone.transform, thisPrefab.name + "(Clone)");
		// Without uniqueFX a new instance is spawned even when a clone is already under the bone.
		if (fxFind != null && uniqueFX)
		{
			fxInstance = fxFind.gameObject;
			fxInstance.SetActive(true);
			StartEmission();
		}
		else
		{
			fxInstance = ELSANIA_Prefab.Spawn(thisPrefab, thisBone, parent, ignoreRotation, constrainToFloor);
		}

		// Radius is only applied when radiusScale is set, and it is applied to the reused clone or
		// to the new instance alike.
		if (!radiusScale) { return; }

		SetRadius(animator);
	}
	
	public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// The keep option falls through the switch and leaves the instance as it is.
		if (fxInstance != null)
		{
			switch (onExit)
			{
			case OnExit.deactivate:
				fxInstance.SetActive (false);
				break;
			case OnExit.destroy:
				UnityEngine.Object.Destroy(fxInstance);
				break;
			case OnExit.stopEmission:
				StopEmission();
				break;
			}
		}
	}
	
	/// <summary>
	/// Only acts when the instance has an FX_Radius_Ctrl. fromAbility reads the radius from the
	/// RTSBaseObjectVisual above the animator and skips if none is found; custom uses customRadius.
	/// </summary>
	private void SetRadius(Animator animator)
	{
		FX_Radius_Ctrl wrad = fxInstance.GetComponent<FX_Radius_Ctrl>();
		if (wrad == null) { return; }

		switch (setScale) {
			case SetScale.fromAbility:
			
				RTSBaseObjectVisual wvis = animator.GetComponentInParent<RTSBaseObjectVisual>();
				if (wvis == null) { return; }
				
				wrad.radius = wvis.GetAbilityRadius();
				break;
			case SetScale.custom:
			
				wrad.radius = customRadius;
			
				break;
		}
		
	}
		
	/// <summary>
	/// Replays the systems cached by the last StopEmission. If emission was never stopped, the
	/// array is null and nothing is restarted.
	/// </summary>
	private void StartEmission()
	{
		if (fxSystems == null) { return; }

		foreach (ParticleSystem ps in fxSystems)
		{
			ps.Play(true);
		}		
	}
	
	private void StopEmission()
	{
		// Refreshes the cache so that a later reuse restarts these same systems. StopEmitting lets
		// live particles finish rather than clearing them.
		fxSystems = fxInstance.GetComponentsInChildren<ParticleSystem>();
		
		foreach (ParticleSystem ps in fxSystems)
		{
			ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}
	}
}
