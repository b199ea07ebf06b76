/*
 * Lays out every active object in Objects on a circle or arc around Center each frame, recomputing
 * from scratch so that enabling or disabling a child re-spaces the rest. Auto mode splits a full
 * turn evenly, while manual mode steps by Spacing degrees and centres the arc on CenterOffset.
 */
using System.Collections.Generic;
using UnityEngine;

public class BFRadialMenu : MonoBehaviour
{
	public RectTransform Container;
	public List<Transform> Objects;
	public Vector3 Center;
	[HideInInspector]
	public float Radius;
	[HideInInspector]
	public float Spacing;
	[HideInInspector]
	public float Offset;
	[HideInInspector]
	public float CenterOffset;
	[HideInInspector]
	public bool Auto;

	public void Update()
	{
		// Inactive objects are dropped first so that the counts used for spacing include only
		// visible entries.
		var activeInHier = new List<Transform>(Objects.Count);
		for (int i = 0; i < Objects.Count; ++i)
		{
			if(Objects[i].gameObject.activeInHierarchy)
			{
				activeInHier.Add(Objects[i]);
			}
		}

		for (int i = 0; i < activeInHier.Count; ++i)
		{
			float theta;
			float newSpacing = Spacing > 0 ? Spacing : 1;
			newSpacing *= Mathf.PI / 180;

			float offset;

			if (Auto)
			{
				// Auto example with 4 objects: theta is 0, π/2, π and 3π/2. Offset is added as-is,
				// without a degree conversion.
				theta = (2 * Mathf.PI / (activeInHier.Count)) * i;
				offset = Offset;
			}
			else
			{
				theta = newSpacing * i;
				// Manual example with Spacing 30 and 3 objects: the offset is CenterOffset minus
				// 30°, giving -30°, 0° and 30° around CenterOffset.
				offset = (CenterOffset - Spacing * ((activeInHier.Count - 1) / 2f)) * Mathf.PI / 180;
			}
			theta += offset;
			
			// Sin drives x and Cos drives y, so theta 0 points straight up and angles grow
			// clockwise.
			float x = Mathf.Sin(theta) * Radius * Screen.width / Container.rect.width;
			float y = Mathf.Cos(theta) * Radius * Screen.height / Container.rect.height;

			activeInHier[i].position = (Center + new Vector3(x, y, 0));
		}
	}
}
