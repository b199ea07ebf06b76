/*
 * Spawns one copy of the FX prefab on every active child whose name contains the bone name, keeps
 * the copies in instances, and applies the onExit choice to all of them when the state ends. With
 * uniqueFX and a stored list, a later entry reactivates the stored copies and replays their
 * particles instead of spawning more.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Instance multiple FX prefabs based on finding all children containing the bone name

public class ELSANIA_Start_Spawn_Multibone : StateMachineBehaviour {
	
	public enum Bone
	{
		launch,
		weapon_trail,
		jaw
	};
	
	public enum OnExit
	{
		keep,
		deactivate,
		destroy,
		stopEmission
	};

	public GameObject fxPrefab;
	
	[Header ("Prefab Instance")]
	public string fxPrefabKey;
	[Tooltip("Bone or null in hierarchy of character/building prefab (if bone doesn't exist it defaults to 'Origin')")]
	public Bone bone;
	
	[Header ("Prefab Options")]
	[Tooltip("Transform it to child of bone/null")]
	public bool parent;
	[Tooltip("Don't instantiate if FX prefab already exists in bone")]
	public bool uniqueFX;
	[Tooltip("Retain original XYZ rotation of prefab")]
	public bool ignoreRotation;
	[Tooltip("Ignore Y axis position of bone")]
	public bool constrainToFloor;
	[Tooltip("On machine state exit Keep prefab (self managing or continuous FX), Destroy (one-off FX) or Deactivate (repeated use FX)")]
	public OnExit onExit;
	
	private List<GameObject> instances;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (animator.gameObject == null) { return; }

		GameObject thisPrefab = fxPrefab != null ? fxPrefab : ELSANIA_Prefab.GetFXPrefab(animator, fxPrefabKey);
		if (thisPrefab == null) { return; }
		
		// With uniqueFX, the instances from the first entry are reactivated. After a destroy
		// exit the list is null, so the instances are spawned again.
		if (instances != null && uniqueFX)
		{
			SetActiveInstances(true);
		} else
		{
			// The search starts at the animator's own transform.
			string bonename = bone.ToString();
			
			Transform rootobject = animator.gameObject.transform;
			
			// A new list is made on every spawning entry, so exits act only on the copies from the
			// latest spawn.
			instances = new List<GameObject>();
			
			Transform[] bones = ELSANIA_Prefab.FindChildrenContainingName(rootobject, bonename);
			
			for (int i = 0; i < bones.Length; i++)
			{
				// Bones that are inactive themselves get no copy.
				if (bones[i].gameObject.activeSelf)
				{
					GameObject inst = ELSANIA_Prefab.Spawn(thisPrefab, bones[i].gameObject, parent, ignoreRotation, constrainToFloor);
					instances.Add(inst);
				}
			}
		}
	}
	
	public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// The keep option has no case and leaves the copies untouched.
		switch (onExit)
		{
			case OnExit.deactivate:
				SetActiveInstances(false);
			break;
			case OnExit.destroy:
				DestroyInstances();
			break;
			case OnExit.stopEmission:
				StopEmission();
			break;
		}
	}
	
	/// <summary>
	/// Turning the copies on also restarts all of their particle systems, so reused effects play
	/// again.
	/// </summary>
	private void SetActiveInstances(bool on)
	{
		if (instances == null) { return; }

		for (int i = 0; i < instances.Count; i++)
		{
			instances[i].SetActive (on);
			if (on) { StartEmission(instances[i]); }
		}
	}
	
	private void StartEmission(GameObject fx)
	{
		ParticleSystem[] systems = fx.GetComponentsInChildren<ParticleSystem>();
		
		foreach (ParticleSystem ps in systems)
		{
			ps.Play(true);
		}		
	}
	
	/// <summary>
	/// StopEmitting halts new particles and lets the existing ones live out their lifetime.
	/// </summary>
	private void StopEmission()
	{
		if (instances == null) { return; }
		
		for (int i = 0; i < instances.Count; i++)
		{
			ParticleSystem[] systems = instances[i].GetComponentsInChildren<ParticleSystem>();
			
			foreach (ParticleSystem ps in systems)
			{
				ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			}
		}
	}
	
	
	private void DestroyInstances()
	{
		if (instances == null) { return; }
		
		for (int i = 0; i < instances.Count; i++)
		{
			// Unity carries out Destroy at the end of the frame, not at once.
			UnityEngine.Object.Destroy(instances[i]);
		}
		
		// Nulled so that with uniqueFX the next entry spawns fresh instances.
		instances = null;
	}
}
