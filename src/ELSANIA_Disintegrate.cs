/*
 * On state entry, switches the object's first renderer to a dissolve material. After a delay in
 * seconds it removes the shadow, tweens the shader's _Dissolve value from 0 to 1 and finally hides
 * the renderer. The animator, renderer and property block are kept in fields because the LeanTween
 * callbacks run later, outside the state callbacks.
 */
using UnityEngine;

using EVVONEX.UX.RTS;

public class ELSANIA_Disintegrate : StateMachineBehaviour 
{
    /// <summary>
    /// Shader property IDs are looked up on first use and cached in statics, with -1 meaning not
    /// yet computed.
    /// </summary>
    private static int sMainTexId = -1;
    private static int cMainTexId { get { if (sMainTexId == -1) { sMainTexId = Shader.PropertyToID("_MainTex"); } return sMainTexId; } }
    private static int sDissolveId = -1;
    private static int cDissolveId { get { if (sDissolveId == -1) { sDissolveId = Shader.PropertyToID("_Dissolve"); } return sDissolveId; } }

    public Material material;
    private Renderer renderer;
    private MaterialPropertyBlock matBlock;

    public string materialKey;

    [Tooltip("Select if material will be used for more than one character or character tier")]
    public bool inheritTextures;

    [Tooltip("In seconds (is independent of the animation's normalized time)")]
    public float delay;

    [Tooltip("In seconds (is independent of the animation's normalized time)")]
    public float duration;
    private float dissolve;

    private Material originalMat;

    private RTSBaseObjectUX ux;
    private Animator anim;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

        if (animator == null) { return; }

        Material newMaterial = material != null ? material : ELSANIA_Prefab.GetFXMaterial(animator, materialKey);
        if (newMaterial == null) { return; }

        anim = animator;

        renderer = animator.gameObject.GetComponentInChildren<Renderer>();
        matBlock = new MaterialPropertyBlock();

        ux = RTSBaseObjectUX.GetFromAnimator(animator);

        originalMat = renderer.material;

        // The original main texture is carried into the property block, so a shared dissolve
        // material shows this character's texture. Without one, the method returns before the
        // material swap and no dissolve is scheduled.
        if (inheritTextures) {
            Texture diffuse = originalMat.GetTexture(cMainTexId);

            if (diffuse == null) {
                return;
            }
            else {
                matBlock.SetTexture(cMainTexId, diffuse);
                renderer.SetPropertyBlock(matBlock);
            }
        }

        renderer.material = newMaterial;

        LeanTween.delayedCall(delay, Disintegrate);
    }

    private void Disintegrate() {

        if (anim == null) { return; }

        // Either the blob shadow object is removed or, when there is none, the renderer stops
        // casting shadows.
        if (ux != null && ux.BlobShadow != null)
        {
            ux.DestroyBlobShadow();
        }
        else
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        // Each tween step writes the dissolve value into the same property block, which still
        // holds any inherited texture; with duration 2 the value goes from 0 to 1 over two
        // seconds.
        LeanTween.value(anim.gameObject, 0, 1, duration).setOnUpdate((float dissolve) =>
        {
            if (anim == null) { return; }
            matBlock.SetFloat(cDissolveId, dissolve);
            renderer.SetPropertyBlock(matBlock);
        }).setOnComplete(() =>
        {
            if (renderer == null) { return; }
            renderer.enabled = false;
        });
    }
}
