/*
 * Tweens emission from a start colour to an end colour over a duration, on renderers chosen on
 * state entry from the animated object's hierarchy by the renderer selection. Choices that pick
 * one renderer call the single emission helper. The meshes and skinnedMeshes choices pass every
 * match plus the fade settings to the multi helper.
 */
using UnityEngine;

public class ELSANIA_Emission : StateMachineBehaviour
{
    public enum Renderer { mesh, meshes, character, weapon, skinnedMeshes }

	
	[Tooltip("Renderer type selection: Mesh = 1st mesh in hierarchy. Meshes = All meshes in hierarchy. Character = 1st skinned mesh in hierarchy. Weapon = 2nd skinned mesh in hierarchy. SkinnedMeshes = All skinned meshes.")]
    [ContextMenuItem("Character Summon Preset", "SummonValues")]
    public Renderer renderer;
    public Color startColor;
    public Color endColor;

    [Tooltip("In seconds")]    
	public float duration;

    /// <summary>
    /// The fade fields are passed on only by the meshes and skinnedMeshes choices.
    /// </summary>
    public bool fadeOut;
    public float fadeDuration;
    public bool deactivateOnFade;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        switch (renderer)
        {
            case Renderer.mesh:
                MeshRenderer mesh = animator.gameObject.GetComponentInChildren<MeshRenderer>();
                if (mesh != null)
                {
                    ELSANIA_Prefab.Emission(mesh, startColor, endColor, duration, 0);
                }
                break;
            case Renderer.meshes:
                MeshRenderer[] meshes = animator.gameObject.GetComponentsInChildren<MeshRenderer>();
                if (meshes != null)
                {
                    ELSANIA_Prefab.MultiEmission(meshes, startColor, endColor, duration, fadeOut, fadeDuration, deactivateOnFade);
                }
                break;
            case Renderer.character:
                SkinnedMeshRenderer character = animator.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
                if (character != null)
                {
                    ELSANIA_Prefab.Emission(character, startColor, endColor, duration, 0);
                }
            break;
            case Renderer.weapon:
                // The weapon is the second skinned mesh in hierarchy order, so it is used only
                // when at least two are found.
                SkinnedMeshRenderer[] weapons = animator.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (weapons.Length > 1)
                {
                    ELSANIA_Prefab.Emission(weapons[1], startColor, endColor, duration, 0);
                }
                break;
            case Renderer.skinnedMeshes:
                SkinnedMeshRenderer[] skinnedMeshes = animator.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (skinnedMeshes != null)
                {
                    ELSANIA_Prefab.MultiEmission(skinnedMeshes, startColor, endColor, duration, fadeOut,  fadeDuration, deactivateOnFade);
                }
                break;
        }
    }

	/// <summary>
	/// Called from the Inspector context menu on the renderer field to fill in preset values.
	/// </summary>
	private void SummonValues(){
		renderer = Renderer.skinnedMeshes;
		// Components given on a 0 to 255 scale are multiplied by 1/255: 255 becomes 1.0 and 118
		// about 0.46.
		startColor = new Vector4(255, 240,  118 ,255)* 0.0039215686274509803921568627451f;
		endColor =  Vector4.zero;
		duration = 0.5f;
	}
}
