/*
 * Makes sure a depth-only camera with this component's Depth and CullingMask exists, creating one
 * on its own GameObject named after this object unless a matching camera is already present; it
 * destroys only a camera it created.
 */
using UnityEngine;

public class FX_Camera : MonoBehaviour {

	public float Depth;
	public LayerMask CullingMask;
	private Camera _camera;

	void Start () {

		if(CameraExists()){
			return;
		}

		GameObject FXcameraObj = new GameObject (name+"Camera");
		_camera = FXcameraObj.AddComponent<Camera> ();

		_camera.cullingMask = CullingMask;
		_camera.depth = Depth;
		_camera.clearFlags = CameraClearFlags.Depth;
	}

	private bool CameraExists () {

		foreach(Camera cam in Object.FindObjectsOfType<Camera> ()){
			if ((cam.depth == Depth) && (cam.cullingMask == CullingMask.value) && (cam.clearFlags == CameraClearFlags.Depth)) {
				return true;
			}		
		}
		return false;
	}

	void OnDestroy()
	{
		if (_camera != null && _camera.gameObject != null) {
			Destroy(_camera.gameObject);
		}
	}

}
