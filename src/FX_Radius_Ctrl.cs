/*
 * Fits several effect parts to radius at start. It scales an emitter on the chosen axes, sizes and
 * speeds up mesh particles, scales a helper object by percentage and can scatter items.
 */
using UnityEngine;

public class FX_Radius_Ctrl : MonoBehaviour
{
	public float radius;

	public GameObject emitterFX;
	public enum Scale { XYZ, XZ, Y }
	public Scale scale;

	public GameObject meshFX;

	[Range(0.0f, 100f)]
	public float percentage;
	public GameObject localScale;

	public bool MoveToRadius;
	public GameObject[] MoveItems;
	public float MoveTime;

	void Start()
	{
		if(emitterFX != null)
		{
			switch (scale)
			{
				case Scale.XZ:

					emitterFX.transform.localScale = new Vector3(radius, 1.0f, radius);

					break;
				case Scale.XYZ:

					emitterFX.transform.localScale = new Vector3(radius, radius, radius);

					break;
				case Scale.Y:

					emitterFX.transform.localScale = new Vector3(1.0f, radius, 1.0f);

					break;
			}
		}
		
		if(meshFX != null)
		{
			// Change the scale of the Mesh Particle FX.
			var childParticles = meshFX.GetComponentsInChildren<ParticleSystem>();
	
			foreach(var fx in childParticles)
			{
				var fxModule = fx.main;
				fxModule.startSize = radius * 3.0f;
				// Only the constant part of the start speed is read, then it is multiplied by
				// radius.
				fxModule.startSpeed = fxModule.startSpeed.constant * radius;
			}
		}
		
		if(localScale != null)
		{
			// Percentage is taken of radius: 50 percent with radius 4 gives a uniform scale of 2.
			float newScale = percentage * 0.01f * radius;
			localScale.transform.localScale = new Vector3(newScale, newScale, newScale);
		}

		if(MoveToRadius && MoveItems.Length > 0)
		{
			MoveItemsToRadius();
		}
	}

	public void MoveItemsToRadius()
	{
		for(int i = 0; i < MoveItems.Length; i++)
		{
			// Items land in a square of side radius centered on the local origin, not in a circle,
			// at height 0.
			float limit = radius * 0.5f;

			float newPosX = Random.Range(-limit, limit);
			float newPosZ = Random.Range(-limit, limit);

			Vector3 randPosition = new Vector3(newPosX, 0.0f, newPosZ);
		
			LeanTween.moveLocal(MoveItems[i], randPosition, MoveTime);
		}
	}
}
