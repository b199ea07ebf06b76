/*
 * Slides a UI element to showPosition or hidePosition with LeanTween while fading its CanvasGroup
 * alpha, or snaps it straight to the shown state. ShowFx or SetFx must run first, since they cache
 * the RectTransform and CanvasGroup that HideFx and the spin in Update need, and every entry point
 * returns early while the object is inactive.
 */
using UnityEngine;

public class FX_ScreenFx : MonoBehaviour
{
    public Vector3 showPosition;
    public Vector3 hidePosition;
    RectTransform rect;
    CanvasGroup canvas;
    public bool rotation;

    public void ShowFx(float showTime = 1.0f)
    {
        if (gameObject == null || !gameObject.activeInHierarchy) { return; }

        // The cast throws if the object has a plain Transform rather than a RectTransform.
        rect = (RectTransform)gameObject.transform;
        canvas = rect.GetComponent<CanvasGroup>();

        LeanTween.move(rect, showPosition, showTime).setEase(LeanTweenType.easeOutQuart);
        // The fade takes 80% of the move time, e.g. showTime 1 gives a 0.8 second fade from 0 to
        // 1.
        LeanTween.value(rect.gameObject, 0.0f, 1.0f, showTime * 0.8f).setOnUpdate((float opacity) =>
        {
            if (gameObject == null || canvas == null) { return; }
            canvas.alpha = opacity;
        });
    }

    public void SetFx()
    {
        if (gameObject == null || !gameObject.activeInHierarchy) { return; }

        rect = (RectTransform)gameObject.transform;
        canvas = rect.GetComponent<CanvasGroup>();

        if (rect != null)
        {
            rect.localPosition = showPosition;
        }

        if (canvas != null)
        {
            canvas.alpha = 1.0f;
        }
    }

    public void HideFx(float hideTime)
    {
        if (gameObject == null || !gameObject.activeInHierarchy || rect == null) { return; }

        LeanTween.move(rect, hidePosition, hideTime).setEase(LeanTweenType.easeOutQuart);
        LeanTween.value(rect.gameObject, 1.0f, 0.0f, hideTime * 0.8f).setOnUpdate((float opacity) =>
        {
            if (gameObject == null || canvas == null) { return; }
            canvas.alpha = opacity;
        });
    }

    void Update()
    {
        if (!rotation) { return; }
        if (gameObject == null || !gameObject.activeInHierarchy || rect == null) { return; }

        // Unscaled time keeps the 2.5 degrees per second spin going while Time.timeScale is 0.
        rect.Rotate(new Vector3(0.0f, 0.0f, 2.5f * Time.unscaledDeltaTime));
    }
}
