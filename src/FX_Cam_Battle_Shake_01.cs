/*
 * Outside build mode, shakes the render mode's camera once after a delay. Each frame it offsets
 * the camera's local x and y by a random amount scaled by magnitude and a damping factor, and at
 * the end it restores the stored starting position. Timing uses unscaled delta time, so the shake
 * runs at the same speed when the time scale changes.
 */
using EVVONEX.Anvil;
using UnityEngine;
using System.Collections;

public class FX_Cam_Battle_Shake_01 : MonoBehaviour {

    public float duration;
    public float magnitude;
    public float delay;
    public float rampIn;
    public float rampOut;

    public Camera ShakeCamera;
    protected Vector3 originalPos;

    protected float currentMagnitude;

    public bool buildMode = false;

    // Use this for initialization
    void Start () 
    {
        // Check if we are in Build Mode
        if (Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBuildModeUX != null)
        {
            return; // Do not trigger during build mode
        }

        // Store the camera component and original position
        ShakeCamera = BFRenderMode.mCameraPrefabObj.GetComponentInChildren<Camera>();
        // Stored once. Every frame's offset is added to this fixed point, and the camera returns
        // to it at the end.
        originalPos = ShakeCamera.transform.localPosition;
        currentMagnitude = 0f;

        // Set the coroutine delay
        StartCoroutine(Shake());
    }
	
    IEnumerator Shake()
    {    
        // Wait to start
        yield return new WaitForSeconds(delay);

        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            if (this == null) 
            {
                yield break;                    
            }

            elapsedTime += Time.unscaledDeltaTime;
            float ratio = elapsedTime / duration;

            // Shake and easing //
            float damp = 1.0f - Mathf.Clamp(4.0f * ratio - 3.0f, 0.0f, 1.0f);
            float x = Random.value * 2.0f - 1.0f;
            float y = Random.value * 2.0f - 1.0f;

            LeanTween.value(this.gameObject, 
                           (float val) => {

                                if (this == null) 
                                {
                                    return;                    
                                }

                                SetCurrentMagnitude(val);

                                }, 0f, magnitude, duration * rampIn); 

            x *= magnitude * damp;
            y *= magnitude * damp;

            ShakeCamera.transform.localPosition = new Vector3(x + originalPos.x, y + originalPos.y, originalPos.z);

            yield return null;
        }

        // Puts the camera back at the position stored in Start once duration has elapsed.
        ShakeCamera.transform.localPosition = originalPos;

    }


    void SetCurrentMagnitude(float val)
    {
        currentMagnitude = val;
    }

}
