/*
 * After delay seconds, tweens the object to moveTo, either in world space or as an offset from its
 * current local position.
 */
using UnityEngine;

public class FX_Translate_Delayed : MonoBehaviour
{
    public float delay;
    public bool localTranslate;
    public Vector3 moveTo;
    public float duration;
    public LeanTweenType easeType;

    void Start()
    {
        LeanTween.delayedCall(delay, Translate);
    }

    void Translate()
    {
        if(this == null || gameObject == null || transform == null) { return; }

        if (localTranslate)
        {
            // Overwrites moveTo, e.g. localPosition (0,1,0) plus moveTo (0,2,0) targets (0,3,0).
            moveTo = gameObject.transform.localPosition + moveTo;
        }

        (localTranslate ? LeanTween.moveLocal(gameObject, moveTo, duration) : LeanTween.move(gameObject, moveTo, duration)).setEase(easeType);
    }
}
