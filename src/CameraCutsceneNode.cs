/*
 * Holds the settings for one camera cutscene shot: the time, ease and field of view for reaching
 * it, an optional look-at point or building, and how and after what delay to return. At start it
 * finds the shot's camera and deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;



public class CameraCutsceneNode : MonoBehaviour {
	public enum ReturnType {
		JumpBackToOriginal,
		MoveOverBuilding,
		SlideBackToOriginal
	}

	public enum PostProcessingStyle {
		CutTo,
		TweenTo
	}

	public float TimeToGetTo;
	public float FOVToGetTo = 17f;
	public EVVONEX.UX.RTS.RTSBaseObjectUX buildingToMoveOver;

	//At start
	public LeanTweenType TypeofTween = LeanTweenType.easeInOutQuad;
	
	//At finish

	public ReturnType HowToReturn;
	public float TimeToReturn;
	public LeanTweenType ReturnTweenType = LeanTweenType.easeInOutQuad;
	public float DelayBeforeReturning = 5f;
	public PostProcessingStyle ReturnPostProcessingStyle = PostProcessingStyle.TweenTo;

	 public Transform LookAtPoint;
	 public bool UseLookAt = false;

	public Camera AssociatedCamera;
	
	public PostProcessingStyle PostProcessingSwitchType;

	void Start () {
		// Passing true includes inactive children. The first camera found is used, and that can be
		// one on this object itself.
		if(AssociatedCamera == null && GetComponentsInChildren<Camera>(true).Length > 0){
			AssociatedCamera = GetComponentsInChildren<Camera>(true)[0];
		}
		if(AssociatedCamera != null){
			AssociatedCamera.gameObject.SetActive(false);
		}
	}
	
	void Update () {
	
	}
}
