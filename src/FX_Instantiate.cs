using UnityEngine;
using EVVONEX.Core;

public class FX_Instantiate
{
    public static void Setup(GameObject fxPrefab, GameObject attachBone, bool child)
	{
		// Get the transform of the bone and instantiate the fx where it is.
		Vector3 position = attachBone.transform.position; 
		
		// Placed at the bone's world position with no rotation.
		var hitFx = Object.Instantiate(fxPrefab, position, Quaternion.identity);

		// Make sure the FX is a child of the bone.
		if (child == true)
		{
			// Setting parent keeps the world position, so the effect stays on the bone and follows
			// it.
			hitFx.transform.parent = attachBone.transform;
		}
	}
}
