/*
 * Spawns one copy of an FX prefab on each transform whose name contains the selected bone name,
 * once the state's normalized time passes a start fraction. OnStateEnter resets the flag and
 * gathers the matching transforms; OnStateUpdate spawns on all of them in a single frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class ELSANIA_Delayed_Spawn_Multibone : StateMachineBehaviour {
    public enum Bone { chest, launch, weapon_trail }
    public enum OnExit { keep, deactivate, destroy }

    [Header("Prefab Instance")]
    [Tooltip("Prefab to instance")]
    public GameObject fxPrefab;
    [Tooltip("Bone or null in hierarchy of character/building prefab (if bone doesn't exist it defaults to 'Origin')")]
    public Bone bone;

    [Header("Prefab Options")]
    [Tooltip("Make it child of the bone/null")]
    public bool parent;

    [Tooltip("Don't spawn if FX prefab already exists in bone")]
    public bool uniqueFX;

    [Tooltip("Retain XYZ rotation of prefab")]
    public bool ignoreRotation;

    [Tooltip("Ignore Y axis position of bone")]
    public bool constrainToFloor;

    [Tooltip("On machine state exit Keep prefab (self managing or continuous FX), Destroy (one-off FX) or Deactivate (repeated use FX)")]
    public OnExit onExit;

    /// <summary>
    /// Refilled on each entry with every matching object, inactive ones included, because
    /// GetComponentsInChildren is called with true.
    /// </summary>
    private List<GameObject> thisBones;
    /// <summary>
    /// After a spawn this holds only the instance for the last bone in the list.
    /// </summary>
    private GameObject fxInstance;

    [Header("Time Options")]
    [Tooltip("Percentage of the current animation")]
    [Range(1, 100)]
    public float startTime;

    private float time;
    private bool spawned;

    private Transform[] children;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // startTime 40 becomes 0.4 of the clip's normalized time.
        time = startTime * 0.01f;
        spawned = false;

        string thisBone = bone.ToString();
        thisBones = new List<GameObject>();
        children = animator.GetComponentsInChildren<Transform>(true);

        foreach (Transform child in children) {
            // Contains is a substring test, so 'chest' also matches names such as 'chest_01';
            // several matches mean several spawns.
            if (child.gameObject.name.Contains(thisBone)) {
                thisBones.Add(child.gameObject);
            }
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (!spawned && stateInfo.normalizedTime >= time) {

            for (int i = 0; i < thisBones.Count; i++) {
                // Looks only among each bone's direct children for the prefab name with the
                // '(Clone)' suffix.
                Transform fxFind = thisBones[i].transform.Find(fxPrefab.name + "(Clone)");

                if (uniqueFX && fxFind != null) {
                    fxInstance = fxFind.gameObject;
                    fxInstance.SetActive(true);
                }
                else {
                    // The scale option is always passed as true here rather than taken from a
                    // field.
                    fxInstance = ELSANIA_Prefab.Spawn(fxPrefab, thisBones[i], parent, ignoreRotation, constrainToFloor, true);
                }

            }

            // Set after the loop, so every bone is handled in one pass and none again during this
            // entry.
            spawned = true;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    }
}
