/*
 * After delay seconds, sets the light's color and raises its intensity from 0 to maxIntensity over
 * half of duration, then lowers it back to 0 over the other half. Nothing is scheduled if no light
 * is assigned at start, and the delayed call checks the light again before using it.
 */
using UnityEngine;

public class FX_Point_Light : MonoBehaviour {

    public Light omniLight;
    public Color lightColor;

    [Range(0, 8)]
    public float maxIntensity;
    public float duration;
    public float delay;

    void Start()
    {
        if (omniLight != null)
        {
            LeanTween.delayedCall(delay, animLight);
        }
    }

    void animLight()
    {
        if (omniLight == null)
        {
            return;
        }
        omniLight.color = lightColor;
        LeanTween.value(omniLight.gameObject, (float a) => { omniLight.intensity = a; }, 0f, maxIntensity, duration * 0.5f)
                 .setOnComplete(()=> { LeanTween.value(omniLight.gameObject, (float a) => { omniLight.intensity = a; }, maxIntensity, 0f, duration * 0.5f); });
    }
}
