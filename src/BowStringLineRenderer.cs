/*
 * Moves a LineRenderer's second point to a draw point. On enable that point is found as the
 * "right_weapon" child of the nearest ancestor named "origin", or of the root if there is none.
 */
using UnityEngine;
 
public class BowStringLineRenderer : MonoBehaviour
{
	public Transform drawPoint;
	LineRenderer line;
	void Awake()
	{
		line = GetComponent< LineRenderer >();
	}

	void OnEnable()
	{
		if(line != null)
		{
			Transform findRefPoint = transform;
			while(findRefPoint.gameObject.name != "origin")
			{
				if(findRefPoint.parent == null)
					break;
				findRefPoint = findRefPoint.parent;
			}
			if(findRefPoint != null)
			{
				GameObject weaponPoint = Utility.GetNamedChild(findRefPoint.gameObject, "right_weapon");
				if(weaponPoint != null)
				{
		 			drawPoint = weaponPoint.transform;
		 			line.SetPosition(1, drawPoint.localPosition);
				}
			}
		}
	}
 
	void Update()
	{
		if(drawPoint == null)
			return;
		if(line != null)
		{
			// Converts the draw point's world position into this object's local space on every
			// frame.
			line.SetPosition (1, transform.InverseTransformPoint(drawPoint.position));
		}
		else
		{
			line = GetComponent< LineRenderer >();
		}
	}
}
