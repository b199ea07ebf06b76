/*
 * Flies a spawned prefab from a world start point toward a resource widget, and pulses the widget
 * when it arrives. Spawn instantiates the prefab, attaches a Doober and records the widget's
 * screen position. It then starts a LeanTween that feeds an eased 0-to-1 progress value into
 * UpdateTween. Each frame, LateUpdate places the object along that progress. At 1 it plays the
 * optional sound, destroys the object and pulses the widget.
 */
using EVVONEX.Core.Loader;
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Doober : MonoBehaviour
{
    private Camera    dooberCamera;
    private ResourceWidgetAnvil targetWidget;

	private Vector3 screenPosition;
	
	private float tweenVal;
	
	private Vector3 startPoint;

	private string soundToPlayOnComplete = string.Empty;
	 public static Doober Spawn( GameObject prefab, Vector3 startPoint, ResourceWidgetAnvil targetWidget, Camera widgetCamera, float duration, Camera dooberCamera = null, float projectedDepth = 4.0f, string soundToPlayOnComplete = "" )
    {
		if (targetWidget == null)
		{
			return null;
		}

		// Null camera means default to the primary
        if( dooberCamera == null )
        {
            dooberCamera = Camera.main;
        }

        if (widgetCamera == null)
        {
            widgetCamera = Camera.main;
        }

        GameObject dooberInstance  = Instantiate( prefab, startPoint, Quaternion.identity );
        Doober     dooberComponent = dooberInstance.AddComponent<Doober>();
        dooberComponent.dooberCamera  = dooberCamera;
        dooberComponent.targetWidget = targetWidget;
        // The widget's screen position is taken once, from the widget camera. Replacing z with
        // projectedDepth makes the later ScreenToWorldPoint give a point that many units in front
        // of the doober camera, 4 by default.
        dooberComponent.screenPosition = widgetCamera.WorldToScreenPoint(targetWidget.transform.position);
        dooberComponent.screenPosition.z = projectedDepth;
		dooberComponent.startPoint = startPoint;
		dooberComponent.soundToPlayOnComplete = soundToPlayOnComplete;

		FX_Rotate fxRotCom = dooberInstance.GetComponentInChildren<FX_Rotate>();
		if (fxRotCom != null)
        {
			// Each doober gets its own random spin speed between 240 and 450.
			fxRotCom.speed = UnityEngine.Random.Range(240f, 450f);
		}

        LeanTween.value( dooberComponent.gameObject, dooberComponent.UpdateTween, 0.0f, 1.0f, duration ).setEase( LeanTweenType.easeInOutQuad );
        return dooberComponent;
    }

    private void UpdateTween( float val )
    {
        // Unity's overloaded null check is true once the object is destroyed, so a tween that
        // still fires afterward does nothing.
        if( this == null || gameObject == null || transform == null )
        {
            return;
        }
        this.tweenVal = val;
    }
        
    void LateUpdate()
    {
        if( dooberCamera == null )
        {
            Destroy( this.gameObject );
            return;
        }

		// The target is recomputed every frame, so it follows the doober camera if that camera
		// moves. At tweenVal 0.5 the object sits halfway between startPoint and that point.
		Vector3 worldPoint = dooberCamera.ScreenToWorldPoint(screenPosition);
		Vector3 projectedLoc = Vector3.Lerp(startPoint, worldPoint, this.tweenVal);
		transform.position = projectedLoc;

        if(tweenVal >= 1.0f)
        {
			if (!String.IsNullOrEmpty(this.soundToPlayOnComplete)) {
				BFAudioManager.PlaySound(this.soundToPlayOnComplete);
			}
            // Destroy takes effect only at the end of the frame, so the Pulse call below still
            // runs.
            Destroy( this.gameObject );
            targetWidget.Pulse( 0.15f );
        }
    }
}
