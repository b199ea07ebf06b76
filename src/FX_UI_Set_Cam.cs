/*
 * Puts the required canvas into screen-space-camera mode on the camera under
 * BFRenderMode.mCameraPrefabObj, then each frame sets its plane distance from that camera's zoom.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class FX_UI_Set_Cam : MonoBehaviour {

	public Canvas FXCanvas;

	private Camera screenSpaceCam;
	private CameraControl camCtrl;
	private float planeDistance;

	void Start () {
		screenSpaceCam = BFRenderMode.mCameraPrefabObj.GetComponentInChildren<Camera>();
		camCtrl = screenSpaceCam.GetComponent<CameraControl>();
		FXCanvas.renderMode = RenderMode.ScreenSpaceCamera;
		FXCanvas.worldCamera = screenSpaceCam;
	}
	void Update () {
		planeDistance = map(camCtrl.mZoomPercent, 0f, 1f, 75, 125);
		FXCanvas.planeDistance = planeDistance;
	}
	
	/// <summary>
	/// Linear remap from the a-range to the b-range, unclamped: zoom 0.5 gives 75 + 0.5 * 50 = 100.
	/// </summary>
	public static float map(float currentValue, float aMin, float aMax, float bMin, float bMax) {
		return bMin + ((currentValue - aMin) * (bMax - bMin) / (aMax - aMin));
	}
}
