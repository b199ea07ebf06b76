/*
 * On state entry, tweens the skybox color from its shared material's current color to tintColor
 * over half a second with LeanTween, bound to the animator's object. It returns early when there
 * is no active UX, terrain visual, skybox, renderer or _Color property.
 */
using UnityEngine;

public class ELSANIA_Tint_Skybox : StateMachineBehaviour {
	
	/// <summary>
	/// The shader property id is looked up on first use and cached in sColorId, where -1 means it
	/// has not been looked up yet.
	/// </summary>
	private static int cColorId
	{
		get {
			if (sColorId == -1) {
				sColorId = Shader.PropertyToID("_Color");
			}
			return sColorId;
		}
	}
	private static int sColorId = -1;
	
	public Color tintColor;
	
	private GameObject skybox;
	private Renderer render;
	private Color original;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		
		if (EVVONEX.Anvil.Anvil.ActiveUX == null || EVVONEX.Anvil.Anvil.ActiveUX.TerrainVisual == null)
			return;
		
		skybox = EVVONEX.Anvil.Anvil.ActiveUX.TerrainVisual.skybox;
		if (skybox == null) { return; }
		
		render = skybox.GetComponent<Renderer>();
		
		if (render != null)
		{
			original = render.sharedMaterial.color;
			
			if (!render.sharedMaterial.HasProperty(cColorId)) { return; }
			
			LeanTween.value(animator.gameObject, original, tintColor, 0.5f).setOnUpdate(
				(Color tint) =>
				{					
					if (render == null || render.material == null) { return; }

					// Writing through render.material gives the renderer its own material copy, so
					// the shared material keeps its color.
					render.material.SetColor(cColorId, tint);
				}
			);	
		}
	}
}
