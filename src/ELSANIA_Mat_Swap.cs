/*
 * On state entry, replaces every material slot of the first skinned mesh renderer with one
 * material, and can restore the saved materials on exit.
 */
using UnityEngine;

public class ELSANIA_Mat_Swap : StateMachineBehaviour
{
    public Material newMaterial;
    public string newMaterialKey;

    private Material[] oldMaterials;
    private SkinnedMeshRenderer renderer;

    public bool revertOnExit;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator.gameObject == null) { return; }

        Material matToSwapTo = newMaterial != null ? newMaterial : ELSANIA_Prefab.GetFXMaterial(animator, newMaterialKey);
        if (matToSwapTo == null) { return; }

        renderer = animator.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
        if (renderer == null) { return; }

        // The previous array is kept so exit can restore it. The replacement has the same slot
        // count, so a three-slot renderer gets three references to the same material.
        oldMaterials = renderer.materials;

        Material[] materialsToSet = new Material[oldMaterials.Length];

        for (int i=0; i < materialsToSet.Length; i++)
        {
            materialsToSet[i] = matToSwapTo;
        }

        renderer.materials = materialsToSet;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!revertOnExit) { return; }

        if (animator.gameObject == null || oldMaterials == null || renderer == null) { return; }

        renderer.materials = oldMaterials;
    }
}
