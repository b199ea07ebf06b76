/*
 * Flashes emission on every mesh or skinned mesh renderer under this object, with one independent
 * tween chain per renderer. With startEmission set, emission fades from startColor to black. When
 * endEmission is also set, it then rises from black to endColor after delayBetweenEmissions. With
 * fadeOut on top of that, the material switches to a blended mode and fades to clear before the
 * renderer's GameObject is deactivated. Without startEmission only the keyword is enabled and no
 * tween runs.
 */
using UnityEngine;
using EVVONEX;
using EVVONEX.Core;

public class FX_Emission_Ctrl : MonoBehaviour
{	
	public enum RenderType { mesh, skinnedMesh }
	public RenderType renderType;
	private Renderer[] renders;
	
	public bool startEmission;
	public float startDuration;
	public Color startColor;

	public float delayBetweenEmissions;

	public bool endEmission;
	public float endDuration;
	public Color endColor;

	public bool fadeOut;
	public float fadeTime;

	private void Start()
	{
		if(gameObject == null)
		{
			return;
		}
		
		switch (renderType)
		{
			case RenderType.mesh:

				MeshRenderer[] meshRender;
				
				meshRender = gameObject.GetComponentsInChildren<MeshRenderer>();
				renders = meshRender;
				
				break;
			
			case RenderType.skinnedMesh:

				SkinnedMeshRenderer[] skinMeshRender;
				
				skinMeshRender = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
				renders = skinMeshRender;

				break;
		}

		// Each renderer gets its own property block, so the tween callbacks for one renderer never
		// overwrite another's values.
		foreach (Renderer render in renders)
		{
			MaterialPropertyBlock matBlock;
			int emissionId;

			matBlock = new MaterialPropertyBlock();
			emissionId = Shader.PropertyToID("_EmissionColor");

			// Reading render.material gives this renderer its own material instance, so keyword
			// and mode changes stay local to it.
			render.material.EnableKeyword("_EMISSION");

			Color originalColor = Color.black;
		
			if (startEmission)
			{
				if (gameObject == null)
					return;

				// Lerp from start color to black.
				LeanTween.value(gameObject, startColor, originalColor, startDuration).setOnUpdate(
				
					(Color emission) =>
					{
						// These checks stop callbacks from writing to objects destroyed while a
						// tween is still running, since Unity reports destroyed objects as null.
						if (matBlock == null || render == null || gameObject == null)
						{
							return;
						}
						// Set the material property.
						matBlock.SetColor(emissionId, emission);
						render.SetPropertyBlock(matBlock);
					}
						
				).setOnComplete(() =>
                            {
                                if (matBlock == null || render == null || gameObject == null)
						        {
						            return;
						        }
                                // Both branches turn emission off once the start fade reaches
                                // black, but only endEmission schedules the second phase.
                                if(endEmission == false)
								{
									// Turn off emission.
									render.material.DisableKeyword("_EMISSION");
								}
								else
								{
									// Turn off emission.
									render.material.DisableKeyword("_EMISSION");

										LeanTween.delayedCall(delayBetweenEmissions, (object f) =>
										{

											if (gameObject == null || render == null || render.material == null)
											{
												return;
											}
											// Emission is enabled again before the end tween
											// because the start phase turned the keyword off.
											render.material.EnableKeyword("_EMISSION");

											// Lerp from black to end color.
											LeanTween.value(gameObject, originalColor, endColor, endDuration).setOnUpdate(
											
												(Color emission) =>
												{
													if (matBlock == null || render == null || gameObject == null)
													{
														return;
													}
													// Set the material property.
													matBlock.SetColor(emissionId, emission);
													render.SetPropertyBlock(matBlock);
												}
													
											).setOnComplete(() =>
											{
												if(fadeOut == true)
												{
													if (render == null || render.material == null || gameObject == null)
													{
														return;
													}
													int metallicId = Shader.PropertyToID("_Metallic"); // Standard
													int colorId = Shader.PropertyToID("_Color"); // Particle
													Color fadeColor = Color.clear;

													// Set to fade mode and lerp to alpha 0.
													render.material.SetFloat("_Mode", 2.0f);
													render.material.SetInt("_SrcBlend", 5);
													render.material.SetInt("_DstBlend", 10);
													render.material.SetInt("_ZWrite", 0);
													render.material.DisableKeyword("_ALPHATEST_ON");
													render.material.EnableKeyword("_ALPHABLEND_ON");
													render.material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
													render.material.renderQueue = 3000;
													
													// This tween is tied to the renderer's own
													// GameObject rather than to this one.
													LeanTween.value(render.gameObject, endColor, fadeColor, fadeTime).setOnUpdate(
													(Color fade) =>
													{
														if (matBlock == null || render == null || gameObject == null)
														{
															return;
														}
														// The alpha is written into _Metallic, and the full
														// fading color goes into both the emission and the
														// particle tint property.
														matBlock.SetFloat(metallicId, fade.a);
														matBlock.SetColor(emissionId, fade);
														matBlock.SetColor(colorId, fade);
														render.SetPropertyBlock(matBlock);
													}).setOnComplete(() =>
													{
														if (render == null || render.material == null)
														{
															return;
														}
														render.material.DisableKeyword("_EMISSION");
														// Only the renderer's GameObject is hidden; this
														// object stays active.
														render.gameObject.SetActive(false);
													});
												}
												
											});
										});	
								}
							}
						    );
			}
		}
	}
}
