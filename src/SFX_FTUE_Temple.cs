/*
 * Plays a scripted card flight: Start finds the render camera and the headquarters visual, loads
 * the card prefab under CardContainer, and once loading completes sets the card up from CardProto.
 * The card's SetFrame callback then starts a chain of LeanTween stages on this GameObject, each
 * launched by the previous stage's completion: fly up in front of the camera, sink, fly above the
 * building, tilt, drop onto it, then the cleanup that destroys this object. renderCam, building,
 * Card3D and playableCard are filled in that order before the first tween runs.
 */
using UnityEngine;

public class SFX_FTUE_Temple : MonoBehaviour
{
	#region Public Parameters
	// Time Options
	//----------------

	[Header("Time Options")]
	[Range (0, 5)] public float flyToCam = 2.0f;
	[Range (0, 5)] public float idleOnCam = 2.0f;

	[Range (0, 5)] public float flyToBuilding = 2.0f;
	[Range (0, 5)] public float idleOnBuilding = 1.0f;

	[Range (0, 5)] public float dropOnFloor = 3.0f;

	// Ease Animation Options
	//----------------

	[Header("Ease Animation Options")]
	public LeanTweenType moveToCam = LeanTweenType.easeOutQuart;
	public LeanTweenType rotateToCam = LeanTweenType.easeOutQuad;
	public LeanTweenType moveToBuilding = LeanTweenType.easeOutCirc;
	public LeanTweenType moveToFloor = LeanTweenType.easeInOutElastic;

	// Transform Options
	//----------------

	[Header("Transform Options")]
	public float distanceFromCam = 2.0f;
	public float rotateOnCam = 90.0f;

	public Vector3 rotateOnBuilding = new Vector3 (90.0f , 90.0f , 90.0f);
	public float scaleOnBuilding = 0.5f;

	public float rotateXBeforeDrop = -90.0f;

	public float distanceFromBuilding = 5.0f;

	// FX Options
	//----------------

	[Header("FX Options")]
	public GameObject toCamFx;
	public GameObject toBuildingFx;
	public GameObject toFloorFx;
	public GameObject onFloorFx;

	[Header("Card Options")]
	public GameObject CardContainer;
	public string CardProto;
	public string PlayableCardPath;
	public float CardScale;
	public Vector3 CardPosition;

	private GameObject Card3D;
	#endregion

	#region Private Parameters
	private Transform renderCam = null;
	private Transform building = null;
	private PlayableCard3D playableCard = null;
	#endregion

	#region Unity Functions

	void Start(){

		// The later stages use renderCam and building without null checks, so the card that starts
		// them is asked for only once both are found.
		Camera cam = BFRenderMode.mCameraPrefabObj.GetComponentInChildren<Camera>();
		if(cam == null){
			return;
		}
		
		renderCam = cam.transform;

		BuilderOverlay builderOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();
		if(builderOverlay == null){
			return;
		}

		if(builderOverlay.HeadquartersUx.Visual == null){
			return;
		}

		building = builderOverlay.HeadquartersUx.Visual.transform;

		// CardSetUp is run only after the load request for PlayableCardPath completes.
		RequestCardAsset(new System.Action(CardSetUp));
	}

	private void BeginSequence(){

		playableCard.SetCardFrameColor();

		if(playableCard.FrameDecor != null){
			playableCard.FrameDecor.SetActive(true);
		}

		if(playableCard.Name != null){
			playableCard.Name.gameObject.SetActive(true);
		}
		
		Card3D.SetLayer("Default");


		//Animate:
		FlyToCam();
	}

	private void FlyToCam(){

		//Enable FX
		if(toCamFx != null){
			toCamFx.SetActive(true);
		}

		// With distanceFromCam 2 the target is 2 units in front of the camera; the card starts 25
		// units below it, and the move takes 85% of flyToCam (1.7 s of 2 s) while the rotation,
		// which drives the next stage, takes the full time.
		Vector3 origin = renderCam.position + renderCam.forward * distanceFromCam;

		transform.position = origin + new Vector3(0, -25, 0);
		transform.rotation = renderCam.rotation;

		LTDescr moveToCamDesc = LeanTween.move(gameObject, origin, flyToCam * 0.85f);
		moveToCamDesc.setEase(moveToCam);

		LTDescr rotateOnCamDesc = LeanTween.rotateZ(gameObject, rotateOnCam, flyToCam);
		rotateOnCamDesc.setEase(rotateToCam);

		rotateOnCamDesc.setOnComplete(IdleOnCam);
	}

	private void IdleOnCam(){

		// Sinks 0.87 units from wherever the fly-in ended, over idleOnCam seconds, then moves on.
		LTDescr idleOnCamDesc = LeanTween.moveY(gameObject, transform.position.y - 0.87f, idleOnCam);
		idleOnCamDesc.setOnComplete(FlyToBuilding);
	}

	private void FlyToBuilding(){

		//Enable FX
		if(toBuildingFx != null){
			toBuildingFx.SetActive(true);
		}

		Vector3 origin = building.position + new Vector3(0, distanceFromBuilding, 0);
		
		LTDescr moveToBuildingDesc = LeanTween.move(gameObject, origin, flyToBuilding);
		moveToBuildingDesc.setEase(moveToBuilding);

		// With flyToBuilding 2, rotation ends after 1 s and scaling after 0.5 s; only the 2 s move
		// triggers the next stage.
		LeanTween.rotate(gameObject, rotateOnBuilding, flyToBuilding * 0.5f);
		LeanTween.scale(gameObject, new Vector3(scaleOnBuilding, scaleOnBuilding, scaleOnBuilding), flyToBuilding * 0.25f);
		
		moveToBuildingDesc.setOnComplete(IdleOnBuilding);
	}

	private void IdleOnBuilding(){

		// Tilts around X to rotateXBeforeDrop before the drop starts.
		LTDescr rotateXBeforeDropDesc = LeanTween.rotateX(gameObject, rotateXBeforeDrop, idleOnBuilding);
		rotateXBeforeDropDesc.setOnComplete(DropOnFloor);
	}

	private void DropOnFloor(){

		//Enable FX
		if(toFloorFx != null){
			toFloorFx.SetActive(true);
		}

		//Rotate card face down
		LeanTween.rotate(gameObject, rotateOnBuilding, dropOnFloor);

		//Animate drop
		LTDescr moveToFloorDesc = LeanTween.move(gameObject, building.position, dropOnFloor);
		moveToFloorDesc.setEase(moveToFloor);

		moveToFloorDesc.setOnComplete(CardCleanup);
	}

	private void CardSetUp(){
		// Card3D is assigned in the load callback inside RequestCardAsset, which this relies on
		// having run first.
		playableCard = Card3D.GetComponent<PlayableCard3D>();
		// Without the card component or a proto name, BeginSequence is never handed to SetFrame,
		// so no tween starts.
		if(playableCard == null || string.IsNullOrEmpty(CardProto)){
			return;
		}

		EVVONEX.PELMEVEL.RTS.ProtoData.ProtoCard proto = EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LoadedData.GetProtoObject<EVVONEX.PELMEVEL.RTS.ProtoData.ProtoCard>(CardProto, false);
		if(proto == null){
			return;
		}

		EVVONEX.PELMEVEL.RTS.ProtoData.RuntimeCardReference cardRef = new EVVONEX.PELMEVEL.RTS.ProtoData.RuntimeCardReference(proto.Id, 1);
		playableCard.Setup(cardRef);
		playableCard.SetFrame(BeginSequence);
	}

	private void RequestCardAsset(System.Action actionOnComplete) {

		UxManager.DefaultAssetCache.LoadAsset<GameObject> (PlayableCardPath, delegate(GameObject asset) {
			if(asset == null){
				return;
			}
			Card3D = Instantiate(asset) as GameObject;
			InitAssetTransforms(Card3D.transform, CardContainer.transform);
		});

		// Waits on the same path; the completion action reads Card3D set by the load callback
		// above.
		UxManager.DefaultAssetCache.WaitForAssetRequests(new string[]{PlayableCardPath}, delegate() {

			if(actionOnComplete != null)
				actionOnComplete();
		});
	}

	/// <summary>
	/// The instance ends parented under the given transform, turned 180 degrees on Y, scaled
	/// uniformly by CardScale and placed at CardPosition.
	/// </summary>
	private void InitAssetTransforms(Transform obj, Transform parent){
		obj.SetParent(parent);
		obj.localPosition = Vector3.zero;
		obj.localEulerAngles = new Vector3(0,180,0);
		obj.localScale = new Vector3(CardScale, CardScale, CardScale);
		obj.localPosition = CardPosition;
	}

	private void CardCleanup(){

		//Enable FX
		if(onFloorFx != null){
			onFloorFx.SetActive(true);
		}

		// Sinks to world Y -1 and flattens Z scale to 0 in 0.1 s; the object itself is destroyed
		// 2.5 s later.
		LeanTween.moveY(gameObject, -1.0f, 0.1f);
		LeanTween.scaleZ(gameObject, 0, 0.1f);

		Destroy(gameObject, 2.5f);
	}

	#endregion
}
