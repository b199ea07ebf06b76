/*
 * On entering the state, waits delay seconds and then tweens the animator's parent object,
 * rotating it on X to rotate over rotateTime and moving its local Y to moveY over moveTime,
 * through ELSANIA_Prefab.MoveRotate.
 */
using System;
using UnityEngine;

public class ELSANIA_MoveRotate : StateMachineBehaviour
{
    [Header("Move/Rotate over time")]
    public float rotate;
    [Tooltip("In seconds"), Range(0f, 5f)]
    public float rotateTime;
    public float moveY;
    [Tooltip("In seconds"), Range(0f, 5f)]
    public float moveTime;
    public float delay;
    

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The parent is taken now, so the animator's object must have one; it is the parent that
        // moves, not the animator's own object.
        GameObject parent = animator.gameObject.transform.parent.gameObject;
        LeanTween.delayedCall(delay, f =>{
            // Skips the tween if the animator was destroyed during the delay.
            if (animator != null)
            {
                ELSANIA_Prefab.MoveRotate(parent, rotate, rotateTime, moveY, moveTime);
            }
        });
    }
}
