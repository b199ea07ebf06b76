using UnityEngine;

/// <summary>
/// Like ELSANIA_Destroy_Specific_FX's sibling, but the child name must also contain FXNameKey.
/// </summary>
public class ELSANIA_Destroy_Specific_FX : StateMachineBehaviour
{
    public string FXNameKey = string.Empty;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (Transform child in animator.gameObject.transform)
        {
            // An empty FXNameKey matches every name, so every "FX_" child is destroyed.
            if (child.name.Contains("FX_") && child.name.Contains(FXNameKey))
            {
                Destroy(child.gameObject);
            }
        }
    }
}
