/*
 * Points each listed particle system's shape module at the first SkinnedMeshRenderer under this
 * object's parent, so the particles emit from that mesh.
 */
using UnityEngine;

public class FX_Set_SkinnedMesh : MonoBehaviour
{
    public ParticleSystem[] fx;

    void Start()
    {
        if(fx.Length < 1) { return; }

        SkinnedMeshRenderer render = transform.parent.GetComponentInChildren<SkinnedMeshRenderer>();

        if (render != null)
        {
            for(int i = 0; i < fx.Length; i++)
            {
                // Stops at the first null entry; systems listed after it stay unchanged.
                if(fx[i] == null) { break; }

                var shape = fx[i].shape;
                shape.enabled = true;
                shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                shape.skinnedMeshRenderer = render;
            }
        }
    }
}
