/*
 * Fades the animated object's skinned or plain mesh renderers by switching them to a fade material
 * and lowering the alpha of its _Color through one shared property block. OnStateEnter picks the
 * material, collects the renderers and records each one's main texture. After the delay,
 * OnStateUpdate reapplies the material and advances the fade each frame until the lifetime passes
 * the duration, then handles the shadow. fadeOut reads the lifetime, duration, textures and block
 * kept in fields.
 */
using UnityEngine;

using EVVONEX.UX.RTS;

public class ELSANIA_Fade_Out : StateMachineBehaviour
{
    public enum RenderType { skinnedMesh, mesh }

    private static int sMainTexId = -1;
    private static int cMainTexId { get { if (sMainTexId == -1) { sMainTexId = Shader.PropertyToID("_MainTex"); } return sMainTexId; } }

    private static int sColorId = -1;
    private static int cColorId { get { if (sColorId == -1) { sColorId = Shader.PropertyToID("_Color"); } return sColorId; } }

    public Material material;
    private Renderer[] renderer;
    private MaterialPropertyBlock matBlock;
    private MaterialPropertyBlock weaponMatBlock;

    public string materialKey;

    public RenderType renderType;

    [Tooltip("In seconds (is independent of the animation's normalized time)")]
    public float delay;

    [Tooltip("In seconds (is independent of the animation's normalized time)")]
    public float duration;
    private float lifetime;

    /// <summary>
    /// One entry per renderer, in the same order, holding its original main texture or null.
    /// </summary>
    private Texture[] diffuse;
    private Color color;

    private Material oldMaterial;
    private Material newMaterial;

    private RTSBaseObjectUX ux;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        newMaterial = material != null ? material : ELSANIA_Prefab.GetFXMaterial(animator, materialKey);
        if (newMaterial == null) { return; }

        switch (renderType)
        {
            case RenderType.skinnedMesh:
                renderer = animator.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                break;
            case RenderType.mesh:
                renderer = animator.gameObject.GetComponentsInChildren<MeshRenderer>();
                break;
        } 
        
        matBlock = new MaterialPropertyBlock();

        ux = RTSBaseObjectUX.GetFromAnimator(animator);

        // Opaque white; only the alpha changes during the fade.
        color = new Color(1, 1, 1, 1);
        diffuse = new Texture[renderer.Length];

        // Each renderer gets its original texture through the block before any material swap.
        for (int i = 0; i < renderer.Length; i++)
        {
            oldMaterial = renderer[i].material;
            diffuse[i] = oldMaterial.GetTexture(cMainTexId);

            if (diffuse[i] != null) { matBlock.SetTexture(cMainTexId, diffuse[i]); }
            renderer[i].SetPropertyBlock(matBlock);
        }
        
        lifetime = 0;
    }
	
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (newMaterial == null) { return; }

        // delay is compared against the seconds elapsed in the state, while lifetime counts real
        // seconds against duration.
        if (stateInfo.normalizedTime * stateInfo.length >= delay && lifetime <= duration)
        {
            // A battle object whose UX suppresses fade-out returns here, which also skips the
            // shadow step for that frame.
            RTSBaseObjectVisual objectVisual = animator.GetComponentInParent<RTSBaseObjectVisual>();

            if (objectVisual != null)
            {
                var objectUX = objectVisual.UXObject as RTSBattleObjectUX;
                if (objectUX != null && objectUX.DoSuppressFadeOut)
                {
                    return;
                }
            }

            for (int i = 0; i < renderer.Length; i += 1)
            {
                // The material is assigned on every frame of the fade, not just once.
                renderer[i].material = newMaterial;
            }

            fadeOut();
            // Advanced after the fade, so the first frame draws full alpha; once lifetime exceeds
            // duration, the block keeps its last alpha.
            lifetime += Time.deltaTime;
        }

        // duration is compared against normalizedTime here; the shadow step needs at least one
        // renderer.
        if (stateInfo.normalizedTime >= duration && renderer.Length > 0 && renderer[0] != null)
		{
            if (ux != null && ux.BlobShadow != null)
            {
                ux.DestroyBlobShadow();
            }
            else
            {
                renderer[0].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
		}
    }

    private void fadeOut(){
        // Mathf.Lerp clamps its factor: with duration 2 and lifetime 0.5 the alpha is 0.75, and it
        // never drops below 0.
        float alpha = Mathf.Lerp(1, 0, lifetime / duration);
        color.a = alpha;
        matBlock.SetColor(cColorId, color);

        for(int i=0; i<renderer.Length; i++){
            // The texture is set again before each renderer so each one keeps its own recorded
            // texture alongside the shared colour.
            if (diffuse[i] != null) { matBlock.SetTexture(cMainTexId, diffuse[i]); }
            renderer[i].SetPropertyBlock(matBlock);
		}
	}
}
