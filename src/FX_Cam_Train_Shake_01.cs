using UnityEngine;
using System.Collections;

/// <summary>
/// Shakes the camera after a delay, but only while a training cutscene is playing.
/// </summary>
public class FX_Cam_Train_Shake_01 : MonoBehaviour {

    public float duration;
    public float magnitude;

    public Camera ShakeCamera;
    protected Vector3 originalPos;

    public float delay;

    // Use this for initialization
    void Start () 
    {
        // Store the camera component and original position
        ShakeCamera = BFRenderMode.mCameraPrefabObj.GetComponentInChildren<Camera>();
        originalPos = ShakeCamera.transform.localPosition;

        // Set the coroutine delay
        Invoke("Delay", delay);
    }
	
    void Delay()
    {
        // Make sure we are in a cutscene for Training before we start
        if (BFRenderMode.mCameraPrefabObj.GetComponentInChildren<CameraControl>().CutsceneHappening)
        {
            StartCoroutine(Shake());
        }
    }

    IEnumerator Shake()
    {    
        float elapsedTime = 0f;

        // Store the original position in update as last position could become stale and we want to rest to the proper position
        while (elapsedTime < duration)
        {
            // Re-read every frame so the cutscene's own camera motion is followed, not
            // overwritten.
            originalPos = ShakeCamera.transform.localPosition;

            // Scaled time, unlike the battle shake, so pausing or slowing the game also slows this
            // shake.
            elapsedTime += Time.deltaTime;
            float ratio = elapsedTime / duration;

            // Shake and easing //
            float damp = 1.0f - Mathf.Clamp(4.0f * ratio - 3.0f, 0.0f, 1.0f);
            float x = Random.value * 2.0f - 1.0f;
            float y = Random.value * 2.0f - 1.0f;
            x *= magnitude * damp;
            y *= magnitude * damp;

            ShakeCamera.transform.localPosition = new Vector3(x + originalPos.x, y + originalPos.y, originalPos.z);

            yield return null;
        }

        // This position is the one read on the last frame, which already includes that frame's
        // offset.
        ShakeCamera.transform.localPosition = originalPos;
    }
}
