/*
 * Shows and hides a UI element by tweening its CanvasGroup alpha between HideOpacity and
 * ShowOpacity along with its scale, and switches raycast blocking and interactivity with the
 * visible state. Show, Hide and SetOut cancel any running fade and scale tweens, found by stored
 * id, so the calls can interrupt each other. Showing records the target state at once, not when
 * the tweens finish.
 */
using System;
using UnityEngine;

[RequireComponent(typeof (CanvasGroup))]
public class BFFadeIn : MonoBehaviour

{
  public CanvasGroup CanvasGroup;
  public Vector3 ScaleFromOffset;
  public float HideOpacity;
  public float Delay;
  public bool Showing;
  public float ShowOpacity = 1f;
  public float Length = 0.2f;

  private int _scaleTweenId = -1;
  private int _fadeTweenId = -1;
  /// <summary>
  /// Tweens are kept as ids and looked up on demand; -1 means none has been started.
  /// </summary>
  private LTDescr _scaleTween => _scaleTweenId != -1 ? LeanTween.description(_scaleTweenId) : null;
  private LTDescr _fadeTween => _fadeTweenId != -1 ? LeanTween.description(_fadeTweenId) : null;

  private Vector3 scaleFrom;

  private void Reset()
  {
    CanvasGroup = GetComponent<CanvasGroup>();
  }

  private void Awake()
  {
    // Awake applies the starting state and moves the scale to the hidden offset only when Showing
    // starts false.
    CanvasGroup.alpha = Showing ? ShowOpacity : HideOpacity;
    ToggleInteractive(Showing);
    // The hidden scale is the scale at Awake plus ScaleFromOffset, and Hide tweens back to it
    // unless an override is passed.
    scaleFrom = transform.localScale + ScaleFromOffset;
    if (!Showing) transform.localScale = scaleFrom;
  }

  public void Show(bool force = false, float delay = -1f, Action callback = null)
  {
    // Without force a repeated call is ignored; the this == null test catches a destroyed Unity
    // object.
    if ((!force && Showing) || this == null || gameObject == null || CanvasGroup == null)
    {
      return;
    }

    _scaleTween?.cancel();
    _fadeTween?.cancel();

    // Interaction is enabled at once, before the fade even starts.
    ToggleInteractive(true);

    if (Length > 0f)
    {
      _fadeTweenId = LeanTween.value(gameObject, a =>
      {
        if (CanvasGroup != null) CanvasGroup.alpha = a;
      }, HideOpacity, ShowOpacity, Length).setDelay((delay > -1f ? delay : Delay)).id;
      // Scale grows to Vector3.one whatever the scale captured in Awake, and runs 0.2 s longer
      // than the fade, so the callback fires after alpha has settled.
      _scaleTweenId = LeanTween.value(gameObject, v =>
      {
        transform.localScale = v;
      }, transform.localScale, Vector3.one, Length + .2f).setEase(LeanTweenType.easeOutQuart).setOnStart(
        () =>
        {
          gameObject.SetActive(true);
        }).setDelay((delay > -1f ? delay : Delay)).setOnComplete(() =>
          {
            callback?.Invoke();
          }).id;
    }
    else
    {
      // When Length is zero or less, alpha jumps to 1 rather than ShowOpacity and the scale is
      // left unchanged.
      CanvasGroup.alpha = 1f;
      callback?.Invoke();
    }

    Showing = true;
  }

  public void Hide(bool force = false, float delay = -1f, Action callback = null, Vector3? scaleFromOverride = null)
  {
    if ((!force && !Showing) || this == null || gameObject == null || CanvasGroup == null)
    {
      return;
    }

    _scaleTween?.cancel();
    _fadeTween?.cancel();

    ToggleInteractive(false);

    if (Length > 0f)
    {
      _fadeTweenId = LeanTween.value(gameObject, a =>
      {
        if (CanvasGroup != null)
        {
          CanvasGroup.alpha = a;
        }
      }, ShowOpacity, HideOpacity, Length).setDelay((delay > -1f ? delay : Delay)).setOnComplete(() =>
      {
        // callback runs once when Length > 0: the fade ends before the scale tween and clears it,
        // so the scale tween's completion finds it null.
        transform.localScale = transform.localScale + ScaleFromOffset;
        callback?.Invoke();
        callback = null;
      }).id;
      // The scale tween targets scaleFromOverride when one is given, and the hidden scale from
      // Awake otherwise.
      _scaleTweenId = LeanTween.value(gameObject, v =>
      {
        transform.localScale = v;
      }, transform.localScale, scaleFromOverride ?? scaleFrom, Length + .2f).setEase(LeanTweenType.easeOutQuart).setOnStart(
        () =>
        {
          gameObject.SetActive(true);
        }).setDelay((delay > -1f ? delay : Delay)).setOnComplete(() =>
          {
            callback?.Invoke();
          }).id;
    }
    else
    {
      CanvasGroup.alpha = HideOpacity;
      callback?.Invoke();
    }

    Showing = false;
  }

  public void SetOut()
  {
    if (this == null || gameObject == null || transform == null || CanvasGroup == null)
    {
      return;
    }

    _scaleTween?.cancel();
    _fadeTween?.cancel();

    Showing = false;
    CanvasGroup.alpha = 0f;
    // Scale is set relative to Vector3.one, which matches Show's target rather than the scale at
    // Awake.
    transform.localScale = Vector3.one + ScaleFromOffset;
  }

  private void ToggleInteractive(bool interactive)
  {
    CanvasGroup.blocksRaycasts = interactive;
    CanvasGroup.interactable = interactive;
  }
}
