using UnityEngine;

/// <summary>
/// StateMachineBehaviour to set a animations cycle offset.
/// </summary>
public class ELSANIA_Cycle_Offset : StateMachineBehaviour
{
    /// <summary>
    /// Hash of the animator parameter
    /// </summary>
    public static readonly int animId = BFAnimatorUtils.StringToHash("CycleOffset");

    /// <summary>
    /// When the state is entered we gernerate a random value form 0 - 1 and assigned this as the cycle offset
    /// </summary>
    public override void OnStateEnter(Animator animator,
                                      AnimatorStateInfo stateInfo,
                                      int layerIndex)
    {
        // Random offset in 0..1 so instances entering together do not animate in sync.
        float offset = Random.Range(0f, 1f);
        animator.SetFloat(animId, offset);
    }
}
