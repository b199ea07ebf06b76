/*
 * Sets the object to startScale, then after delay seconds tweens its scale to scaleTo over
 * duration with easeType; with scaleBack set, a second tween shrinks it to zero.
 */
using UnityEngine;

public class FX_Scale : MonoBehaviour
{
    public float delay;
    public Vector3 scaleTo;
    public float duration;
    public bool scaleBack;
    public float delayScaleBack;
    public Vector3 startScale = Vector3.zero;
    public LeanTweenType easeType = LeanTweenType.easeInBounce;

    void Start()
    {
        gameObject.transform.localScale = startScale;
        LeanTween.delayedCall(delay, Scale);
    }

    void Scale()
    {
        if (gameObject == null) { return; }

        LeanTween.scale(gameObject, scaleTo, duration).setEase(easeType);

        if (scaleBack)
        {
            // Timed from the start of the grow tween, so the shrink begins delayScaleBack seconds
            // after the grow ends.
            LeanTween.delayedCall(delayScaleBack + duration, (f) =>
            {
                LeanTween.scale(gameObject, Vector3.zero, duration).setEase(easeType);
            });
        }
    }
}
