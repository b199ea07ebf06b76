/*
 * Spawns an FX prefab on a chosen bone once the state's normalized time passes a start fraction,
 * then can deactivate or destroy it at a later fraction and again when the state exits.
 * OnStateEnter resets the per-entry flags and resolves the bone. OnStateUpdate then does the spawn
 * and the delayed action, in that order. OnStateExit applies the exit policy to the last instance.
 * The bone, the instance and both flags are fields shared by these callbacks, so enter must run
 * before update uses the bone.
 */
using UnityEngine;

public class ELSANIA_Delayed_Spawn : StateMachineBehaviour
{
    /// <summary>
    /// Apart from origin and custom, each member is searched for as a child name by its ToString
    /// text, so renaming a member changes which transform is found.
    /// </summary>
    public enum Bone { origin, chest, launch, weapon_trail, Health_Offset, left_weapon, right_weapon, custom }
    public enum OnDelay { keep, deactivate, destroy }
    public enum OnExit { keep, deactivate, destroy }

    public GameObject fxPrefab;
    [Header("Prefab Instance")]
    public string fxPrefabKey;
    [Tooltip("Bone or null in hierarchy of character/building prefab (if bone doesn't exist it defaults to 'Origin')")]
    public Bone bone;
    public string customBone;
    [Header("Prefab Options")]
    [Tooltip("Make it child of the bone/null")]
    public bool parent;

    [Tooltip("Don't spawn if FX prefab already exists in bone")]
    public bool uniqueFX;

    [Tooltip("Retain XYZ rotation of prefab")]
    public bool ignoreRotation;
    
    [Tooltip("Ignore Y axis position of bone")]
    public bool constrainToFloor;
 
    [Tooltip("On machine state update Keep prefab (self managing or continuous FX), Destroy (one-off FX) or Deactivate (repeated use FX)")]
    public OnDelay onDelay;
    /// <summary>
    /// Set once the delay action has been attempted, so it runs at most once per state entry.
    /// </summary>
    private bool actionDone;

    [Tooltip("On machine state exit Keep prefab (self managing or continuous FX), Destroy (one-off FX) or Deactivate (repeated use FX)")]
    public OnExit onExit;
    [Header("Time Options")]
    [Tooltip("Percentage of the current animation")]
    [Range(1, 100)]
    public float startTime;
 
    [Tooltip("Percentage of the current animation")]
    [Range(1, 100)]
    public float delayActionTime;

    /// <summary>
    /// Transform the FX is spawned on, resolved on each state entry; it falls back to the
    /// animator's own object when the lookup finds nothing.
    /// </summary>
    private GameObject thisBone;
    private GameObject fxInstance;
    private float time;
    private float delay;
    private bool spawned;

    [Tooltip("Retain World-Space Scale of prefab")]
    public bool ignoreScale = true;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator.gameObject == null) { return; }

        // Percentages become normalized-time fractions: startTime 25 gives 0.25, a quarter of the
        // way through the clip's first play.
        time = startTime * 0.01f;
        delay = delayActionTime * 0.01f;
        spawned = false;
        actionDone = false;

        switch (bone)
        {
            case Bone.origin:
                {
                    thisBone = animator.gameObject;
                    break;
                }
            case Bone.Health_Offset:
                {
                    // Health_Offset is searched from the animator's parent rather than its own
                    // transform, so it can be found outside the animated object's hierarchy.
                    Transform find = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform.parent, bone.ToString());
                    GameObject boneObject = find != null ? find.gameObject : null;

                    if (boneObject != null)
                    {
                        thisBone = boneObject.gameObject;
                    }
                    else
                    {
                        thisBone = animator.gameObject;
                    }

                    break;
                }
            case Bone.custom:
                {
                    if (string.IsNullOrEmpty(customBone)) { thisBone = animator.gameObject; }

                    Transform find = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform, customBone);
                    if (find != null)
                    {
                        thisBone = find.gameObject;
                    }
                    else
                    {
                        thisBone = animator.gameObject;
                    }

                    break;
                }
            default:
                {
                    Transform find = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform, bone.ToString());
                    if (find != null)
                    {
                        thisBone = find.gameObject;
                    }
                    else
                    {
                        thisBone = animator.gameObject;
                    }

                    break;
                }
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Spawn FX
        if (!spawned && stateInfo.normalizedTime >= time)
        {
            // normalizedTime keeps growing past 1 on looping states, so the spawned flag, not the
            // time test, limits this to one spawn per entry; an assigned prefab takes priority
            // over the key lookup.
            GameObject fx = fxPrefab != null ? fxPrefab : ELSANIA_Prefab.GetFXPrefab(animator, fxPrefabKey);

            if (fx != null)
            {
                // Transform.Find with a plain name checks only the bone's direct children,
                // matching the prefab name plus the '(Clone)' suffix.
                Transform fxFind = thisBone.transform.Find(fx.name + "(Clone)");

                if (fxFind != null && uniqueFX)
                {
                    // With uniqueFX an existing copy is reused and reactivated, which also revives
                    // one that an earlier deactivate left hidden.
                    fxInstance = fxFind.gameObject;
                    fxInstance.SetActive(true);
                }
                else
                {
                    fxInstance = ELSANIA_Prefab.Spawn(fx, thisBone, parent, ignoreRotation, constrainToFloor, ignoreScale);
                }
            }

            // Set even when no prefab resolved, so a missing prefab is not looked up again every
            // frame.
            spawned = true;
        }

        // Delay Actions
        if (onDelay == OnDelay.keep || !spawned) { return; }

        // delayActionTime 80 gives 0.8; if that fraction is at or below the start fraction, the
        // action fires in the same update as the spawn.
        if (!actionDone && stateInfo.normalizedTime >= delay)
        {
            // Marked before the null check so a missing instance ends the delay step instead of
            // retrying each frame.
            actionDone = true;

            if (fxInstance == null) { return; }
            
            switch (onDelay)
            {
                case OnDelay.deactivate:
                    fxInstance.SetActive(false);
                    break;
                case OnDelay.destroy:
                    Destroy(fxInstance);
                    break;
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The keep policy matches no case and leaves the instance alone.
        if (fxInstance != null)
        {
            switch (onExit)
            {
                case OnExit.deactivate:
                    fxInstance.SetActive(false);
                    break;
                case OnExit.destroy:
                    Destroy(fxInstance);
                    break;
            }
        }
    }
}
