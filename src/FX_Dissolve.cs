/*
 * Animates a shader's _Dissolve value on this renderer through a MaterialPropertyBlock, which
 * overrides the value per renderer without copying the material. After delay it either tweens from
 * range.x to range.y once, or goes there and back.
 */
using UnityEngine;

public class FX_Dissolve : MonoBehaviour
{
	public enum Action { dissolve, inout }
	public Action action;
	public Vector2 range;
	public float delay;
	public float duration;

	private float time;
	private GameObject fx;
	private Renderer fxRender;
	private MaterialPropertyBlock matBlock;
	private static int dissolveID;
	
	private void Start()
	{
		fx = gameObject;
		fxRender = fx.GetComponent<Renderer>();
		matBlock = new MaterialPropertyBlock();
		dissolveID = Shader.PropertyToID("_Dissolve");
		
		switch (action)
		{
			case Action.dissolve:

				time = duration;

				Invoke("Dissolve", delay);
				break;
			case Action.inout:

				// The return leg lasts half of duration: with duration 2, InOut runs 2 seconds
				// forward, then 1 second back.
				time = duration * 0.5f;

				Invoke("InOut", delay);
				break;
		}
	}
	
	// Dissolve one-way.
	void Dissolve()
	{	
		LeanTween.value(gameObject, range.x, range.y, time).setOnUpdate(
			(float dissolve) =>
			{
				// Set the material property.
				matBlock.SetFloat(dissolveID, dissolve);
				fxRender.SetPropertyBlock(matBlock);
			}
		);
	}
	
	// InOut dissolve.
	void InOut()
	{	
		// The forward leg uses the full duration rather than time, and the return leg starts from
		// its completion callback.
		LeanTween.value(gameObject, range.x, range.y, duration).setEase(LeanTweenType.easeOutSine).setOnUpdate(
			
			(float dissolve) =>
			{
				// Set the material property.
				matBlock.SetFloat(dissolveID, dissolve);
				fxRender.SetPropertyBlock(matBlock);
			}
		).setOnComplete(
			() =>
			{
				LeanTween.value(gameObject, range.y, range.x, time).setEase(LeanTweenType.easeOutCirc).setOnUpdate(
					(float dissolve) =>
					{
						// Set the material property.
						matBlock.SetFloat(dissolveID, dissolve);
						fxRender.SetPropertyBlock(matBlock);
					}
				);
			}
		);
	}
}
