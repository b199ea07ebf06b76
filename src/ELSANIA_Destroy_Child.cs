/*
 * Destroys the first child of a named bone once the state's normalized time passes a start
 * fraction. OnStateEnter resolves the bone and captures that child; OnStateUpdate destroys the
 * captured object at most once per entry.
 */
using UnityEngine;

public class ELSANIA_Destroy_Child : StateMachineBehaviour
{
    public enum AttachBone { chest, launch, left_weapon, right_weapon, weapon_impact, weapon_trail }
    [Header("Destroy first child of bone/null")]
    [Tooltip("Bone or null in hierarchy of character/building prefab (if bone doesn't exist it defaults to 'Origin')")]
    public AttachBone attachBone;

    [Tooltip("Percentage of the current animation")]
    [Range(1, 100)]
    public float startTime;

    private float time;

    private GameObject bone;
    private GameObject thisObject;
    private bool destroyed;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // startTime 50 gives 0.5, the middle of the clip's first play.
        time = startTime * 0.01f;
        destroyed = false;

        Transform find = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform, attachBone.ToString());
        if (find != null)
        {
            bone = find.gameObject;
        }
        else
        {
            bone = animator.gameObject;
        }
        // The child is chosen at entry, so children added to the bone later in the state are not
        // considered.
        if (bone.transform.childCount > 0) {
            thisObject = bone.transform.GetChild(0).gameObject;
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (thisObject != null && !destroyed && stateInfo.normalizedTime >= time)
        {
            Destroy(thisObject);
            destroyed = true;
        }
    }
}
