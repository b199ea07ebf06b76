/*
 * Shows or hides the mesh or skinned-mesh renderers under the animator, including inactive ones,
 * at a set point in the state. The point is either startTime seconds after entry (inSeconds) or
 * when normalized time reaches startTime percent. Shadows change with the renderers: the UX blob
 * shadow when one exists, otherwise shadow casting on the first renderer only.
 */
using UnityEngine;

public class ELSANIA_Renderer : StateMachineBehaviour
{
    public enum RenderType
    {
        skinnedMesh,
        mesh
    }
    public enum Set
    {
        activate,
        deactivate,
    }
    /// <summary>
    /// Filled on state entry. When there is no blob shadow, setRenderers needs at least one element
    /// here.
    /// </summary>
    private Renderer[] renderer;
    public RenderType renderType;
    public Set set;
    private bool enabled;
    [Header("Time Options")]
    [Tooltip("Percentage of the current animation"), Range(1, 100)]
    public float startTime;
    public bool inSeconds;
    private float time;
    private bool mod;

    private EVVONEX.UX.RTS.RTSBaseObjectUX ux;
    private Animator anim;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(animator == null) //Sometimes can happen, in some editor scenarios, that the animator is destroyed and this seems called anyway.
        {
            return;
        }

        anim = animator;
        // Used only in percentage mode; for example, 50 gives 0.5.
        time = startTime * .01f;
        mod = false;
        
        switch (renderType)
        {
            case RenderType.skinnedMesh:
                renderer = animator.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                break;
            case RenderType.mesh:
                renderer = animator.gameObject.GetComponentsInChildren<MeshRenderer>(true);
                break;
        }
        
        ux = EVVONEX.UX.RTS.RTSBaseObjectUX.GetFromAnimator(animator);
        if (inSeconds)
        {
            // In seconds mode, startTime is a delay in seconds (2 means two seconds after entry),
            // and OnStateUpdate skips its check.
            LeanTween.delayedCall(startTime, setRenderers);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // normalizedTime is not wrapped here, so in a looping state this fires once, in the first
        // loop that passes time; mod resets only when the state is entered again.
        if (!inSeconds && animator.gameObject != null && !mod && stateInfo.normalizedTime >= time)
        {
            setRenderers();
            mod = true;
        }
    }

    public void setRenderers()
    {
        // The delayed call can fire after the animator is destroyed, and Unity's overloaded ==
        // makes a destroyed animator compare equal to null.
        if(anim == null)
        {
            return;
        }

        switch (set)
        {
            case Set.activate:
                enabled = true;
                if (ux != null && ux.BlobShadow != null) //This is done this way to avoid destroying the player built shadow
                    ux.BlobShadow.SetActive(true);
                else
                    renderer[0].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On; //Enable shadowcasting
                break;
            case Set.deactivate:
                enabled = false;
                if (ux != null && ux.BlobShadow != null)
                    ux.BlobShadow.SetActive(false);
                else
                    renderer[0].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; //Disable shadowcasting, not shadow rendering
                break;
        }
        // Applies the same enabled value to every collected renderer after the shadow change.
        foreach (Renderer rend in renderer)
        {
            rend.enabled = enabled;
        }
    }
}
