/*
 * Spawn finds the sibling object named "FX" plus the canvas name, searches it and its descendants
 * for the object named by button, and hands fxPrefab, that object's anchor child and the child
 * flag to FX_Instantiate.Setup.
 */
using UnityEngine;

public class FX_UI_Spawn : MonoBehaviour {

	public enum AttachAnchor
	{
		center,
		left,
		right
	}
	public GameObject fxPrefab;
	public AttachAnchor attachAnchor = AttachAnchor.center;
	public bool child = true;
	public string button;
	public GameObject canvas;

	/// <summary>
	/// Kept between calls, so a later Spawn that finds no match reuses the earlier one.
	/// </summary>
	private GameObject fxButton ;

	public void Spawn () {

		var FXcanvas =  canvas.transform.parent.Find("FX"+canvas.name).gameObject;
		Transform[] childs = FXcanvas.GetComponentsInChildren<Transform>();
		foreach (Transform child in childs) {
			if(child.name == button){
				fxButton = child.gameObject;
				break;
			}
		}

		if(fxButton != null){
			GameObject anchor = fxButton.transform.Find(attachAnchor.ToString()).gameObject;

			if (fxPrefab != null && anchor != null) {
				FX_Instantiate.Setup(fxPrefab, anchor, child);
			}
		}
	}
}
