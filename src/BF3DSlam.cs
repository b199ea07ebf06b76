using System;
using UnityEngine;

/// <summary>
/// Slams an object down onto the screen: Show scales it from SlamScale times its resting size down
/// to that size; Hide shrinks it away (or to a given scale); SetIn and SetOut jump to the end poses.
/// </summary>
public class BF3DSlam : MonoBehaviour
{
    /// <summary>
    /// How many times its resting size the object starts a slam at.
    /// </summary>
    public float SlamScale = 2f;
    public float Length = 0.3f;
    public float Delay;
    public bool Showing;

    private Vector3 mRestScale = Vector3.one;
    private bool mRestScaleKnown;
    private int mTweenId = -1;

    private void Awake()
    {
        RememberRestScale();
    }

    /// <summary>
    /// The resting size is the scale the object had when first seen, before any slam changed it.
    /// </summary>
    private void RememberRestScale()
    {
        if (!mRestScaleKnown)
        {
            mRestScale = transform.localScale;
            mRestScaleKnown = true;
        }
    }

    private void CancelTween()
    {
        if (mTweenId != -1)
        {
            LeanTween.cancel(gameObject, mTweenId);
            mTweenId = -1;
        }
    }

    /// <summary>
    /// Activates the object and slams it down to its resting size; onComplete runs on landing.
    /// </summary>
    public void Show(Action onComplete = null)
    {
        RememberRestScale();
        CancelTween();
        gameObject.SetActive(true);
        Showing = true;

        Vector3 from = mRestScale * SlamScale;
        transform.localScale = from;
        mTweenId = LeanTween.value(gameObject, (Vector3 s) => transform.localScale = s, from, mRestScale, Length)
            .setDelay(Delay)
            .setEase(LeanTweenType.easeInQuad)
            .setOnComplete(() =>
            {
                mTweenId = -1;
                if (onComplete != null)
                {
                    onComplete();
                }
            }).id;
    }

    /// <summary>
    /// Shrinks the object away and deactivates it when the shrink ends.
    /// </summary>
    public void Hide()
    {
        Hide(Vector3.zero);
    }

    /// <summary>
    /// Tweens the object to the given scale; a zero scale hides it, any other leaves it showing at
    /// that size.
    /// </summary>
    public void Hide(Vector3 toScale)
    {
        RememberRestScale();
        CancelTween();
        bool disappear = toScale == Vector3.zero;
        Showing = !disappear;

        mTweenId = LeanTween.value(gameObject, (Vector3 s) => transform.localScale = s, transform.localScale, toScale, Length)
            .setEase(LeanTweenType.easeOutQuad)
            .setOnComplete(() =>
            {
                mTweenId = -1;
                if (disappear)
                {
                    gameObject.SetActive(false);
                }
            }).id;
    }

    /// <summary>
    /// Puts the object at once in its landed pose: active, at its resting size.
    /// </summary>
    public void SetIn()
    {
        RememberRestScale();
        CancelTween();
        gameObject.SetActive(true);
        transform.localScale = mRestScale;
        Showing = true;
    }

    /// <summary>
    /// Puts the object at once in its pose before a slam: inactive, ready for the next Show.
    /// </summary>
    public void SetOut()
    {
        RememberRestScale();
        CancelTween();
        transform.localScale = mRestScale * SlamScale;
        gameObject.SetActive(false);
        Showing = false;
    }
}
