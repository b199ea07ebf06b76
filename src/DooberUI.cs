/*
 * Does the same flight as Doober but with no camera conversion. The widget's transform position at
 * spawn is the target. LateUpdate lerps from the start point to it by the eased tween value, then
 * destroys the object and pulses the widget when the value reaches 1.
 */
using EVVONEX.Core.Loader;
using UnityEngine;

public class DooberUI : MonoBehaviour
{
	private ResourceWidgetAnvil mTargetWidget;

	private Vector3 mStartScreenPos;
	private Vector3 mTargetScreenPos;
	
	private float tweenVal;
	
	public static DooberUI Spawn( GameObject prefab, Vector3 startPoint, ResourceWidgetAnvil targetWidget, float duration )
	{
		if( targetWidget == null )
		{
			return null;
		}

		GameObject dooberInstance  = Instantiate( prefab, startPoint, Quaternion.identity );
		DooberUI   dooberComponent = dooberInstance.AddComponent<DooberUI>();
		dooberComponent.mTargetWidget = targetWidget;
		// The target is captured once, so a widget that moves later is not followed.
		dooberComponent.mTargetScreenPos = targetWidget.transform.position;
		dooberComponent.mStartScreenPos = startPoint;

		FX_Rotate fxRotCom = dooberInstance.GetComponentInChildren<FX_Rotate>();
		if( fxRotCom != null )
		{
			fxRotCom.speed = UnityEngine.Random.Range( 240f, 450f );
		}

		LeanTween.value( dooberComponent.gameObject, dooberComponent.UpdateTween, 0.0f, 1.0f, duration ).setEase( LeanTweenType.easeInOutQuad );
		return dooberComponent;
	}

	void UpdateTween( float val )
	{
		if( this == null || gameObject == null || transform == null )
		{
			return;
		}
		this.tweenVal = val;
	}
	
	void LateUpdate()
	{
		Vector3 worldPoint = mTargetScreenPos;
		Vector3 projectedLoc = Vector3.Lerp( mStartScreenPos, worldPoint, this.tweenVal );
		transform.position = projectedLoc;
		
		if( tweenVal >= 1.0f )
		{
			Destroy( gameObject );
			mTargetWidget.Pulse( 0.15f );
		}
	}
}
