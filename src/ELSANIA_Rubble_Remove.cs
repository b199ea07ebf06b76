/*
 * On state entry, finds the rubble object named after the animator's parent plus "_Rubble" and
 * destroys it after Delay seconds. When scaleOut is set, it first scales the object toward scaleTo
 * over scaleTime. If no such object is in the scene, nothing is scheduled.
 */
using UnityEngine;

public class ELSANIA_Rubble_Remove : StateMachineBehaviour {

    public float Delay;

    private Animator anim;
    private GameObject rubbleObj;

    [Header("Scale")]
    [Tooltip("Scale Out Before Destorying")]
    public bool scaleOut;
    [Tooltip("Time to scale")]
    public float scaleTime;
    public Vector3 scaleTo = Vector3.zero;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null)
        {
            return;
        }
        anim = animator;

        // The animator must have a parent for this lookup. GameObject.Find returns only an active
        // object with exactly this name.
        rubbleObj = GameObject.Find(anim.transform.parent.name + "_Rubble");

        if (rubbleObj == null)
        {
            return;
        }

        if (scaleOut)
        {
            // The completion handler belongs to the scale tween, so Destroy runs after the scale
            // tween ends.
            LeanTween.delayedCall(Delay, (object f) =>
            {
                LeanTween.scale(rubbleObj, scaleTo, scaleTime).setOnComplete(() =>
                {
                    Destroy(rubbleObj);
                });
            });
        }
        else
        {
            LeanTween.delayedCall(Delay, (object f) =>
            {
                Destroy(rubbleObj);
            });
        }
    }
}
