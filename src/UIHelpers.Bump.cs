/*
 * Chains two LeanTween value tweens on the rect's local scale, starting the second from the first
 * one's completion callback and calling onComplete from the second.
 */
using System;
using UnityEngine;

public static partial class UIHelpers
{
    /// <summary>
    /// Scales the rect up by a fifth and back after delay seconds, then calls onComplete.
    /// </summary>
    public static void Bump(RectTransform rectTransform, float delay, Action onComplete)
    {
        // The scale is captured once, so both stages work from the scale at call time; a call made
        // during a bump starts from the scale reached so far.
        Vector3 originalScale = rectTransform.localScale;
        LeanTween.value(rectTransform.gameObject, (Vector3 s) => rectTransform.localScale = s, originalScale, originalScale * 1.2f, 0.15f)
            .setDelay(delay)
            .setEase(LeanTweenType.easeOutQuad)
            .setOnComplete(() =>
            {
                LeanTween.value(rectTransform.gameObject, (Vector3 s) => rectTransform.localScale = s, originalScale * 1.2f, originalScale, 0.2f)
                    .setEase(LeanTweenType.easeOutBack)
                    .setOnComplete(() =>
                    {
                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    });
            });
    }
}
