/*
 * Each frame, copies the active terrain camera's rotation when there is one, so the object turns
 * with the camera.
 */
using EVVONEX.Anvil;
using UnityEngine;

public class FX_Point_Cam : MonoBehaviour 
{
	private void Start()
	{
		
	}

	private void Update()
	{
		if (Anvil.ActiveUX != null)
		{
			if (Anvil.ActiveUX.TerrainVisual != null)
			{
				if (Anvil.ActiveUX.TerrainVisual.ActiveCamera != null)
				{
					transform.rotation = Anvil.ActiveUX.TerrainVisual.ActiveCamera.transform.rotation;
				}
			}
		}
	}
}
