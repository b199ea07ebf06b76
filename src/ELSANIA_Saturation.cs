/*
 * On entering the state, overrides the _Saturation shader value on the mesh or skinned-mesh
 * renderers under the animator through a property block. It records each material's own value, so
 * that on exit it can write those values back when revertOnExit is set. The renderer array and
 * recorded values from entry are reused on exit.
 */
using UnityEngine;

public class ELSANIA_Saturation : StateMachineBehaviour
{
    public enum RendererType
    {
        mesh,
        skinnedMesh
    }
    public RendererType type;

    public float saturation;
    private int saturationID;

    public bool revertOnExit;

    private Animator anim;
    private Renderer[] renderers;
    private MaterialPropertyBlock matBlock;
    private float[] prevSaturation;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null)
            return;

        saturationID = Shader.PropertyToID("_Saturation");
        matBlock = new MaterialPropertyBlock();

        switch (type)
        {
            case RendererType.mesh:
                // Without includeInactive, renderers on inactive objects are left out.
                renderers = animator.gameObject.GetComponentsInChildren<MeshRenderer>();
                break;
            case RendererType.skinnedMesh:
                renderers = animator.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                break;
        }

        // Renderers whose material lacks the property keep the default 0 here.
        prevSaturation = new float[renderers.Length];
        for (int i = 0; i < renderers.Length; i++)
        {
            if (!renderers[i].sharedMaterial.HasProperty(saturationID)) //some renderers don't have the saturation property
                continue;

            // Reads the shared material's value, not any earlier block, so a revert brings back
            // the material's own setting.
            prevSaturation[i] = renderers[i].sharedMaterial.GetFloat(saturationID);
            matBlock.SetFloat(saturationID, saturation);
            // The same block is applied to each renderer, and SetPropertyBlock replaces any block
            // the renderer already had.
            renderers[i].SetPropertyBlock(matBlock);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null || !revertOnExit)
            return;

        // Uses renderers and prevSaturation from OnStateEnter, with the same indices.
        for (int i = 0; i < renderers.Length; i++)
        {
            matBlock.SetFloat(saturationID, prevSaturation[i]);
            renderers[i].SetPropertyBlock(matBlock);
        }
    }
}
