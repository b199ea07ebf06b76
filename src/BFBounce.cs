/*
 * Loops a bounce on a UI element's scale. After a pause the element grows by BumpAmount with a
 * bounce ease, shrinks back, and repeats until its tweens are cancelled or Play restarts it.
 */
using EVVONEX;
using UnityEngine;

public class BFBounce : MonoBehaviour

{
  public Vector3 BumpAmount;
  private RectTransform _rectTransform;
  private Vector3 _originalScale;

  public void Play()
  {
    // The rest scale is captured only on the first Play, so a restart mid-bump still returns to
    // the true original size.
    if (_rectTransform == null)
    {
      _rectTransform = GetComponent<RectTransform>();
      _originalScale = _rectTransform.localScale;
    }

    LeanTween.cancel(gameObject);
    Bump();
  }

  private void Bump()
  {
    LeanTween.value(gameObject, (Vector3 f) =>
        {
          _rectTransform.localScale = f;
        }, _originalScale, _originalScale + BumpAmount, .5f
      )
      .setDelay(.5f)
      .setEase(LeanTweenType.easeOutBounce)
      .setOnComplete(() =>
      {
        LeanTween.value(gameObject, (Vector3 f) =>
        {
          _rectTransform.localScale = f;
        }, _originalScale + BumpAmount, _originalScale, .2f)
        .setDelay(.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(Bump);
      });
  }
}
