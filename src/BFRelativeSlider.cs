/*
 * Slides a RectTransform's anchored position between a show position and a hide position that
 * differ by OffsetPos, using one cancellable LeanTween. The position at Awake, or at the latest
 * ResetShowAndHide call, is taken as the end for the current state, and the other end is derived
 * from it.
 */
using System;
using UnityEngine;

public class BFRelativeSlider : MonoBehaviour

{
  private Vector2 _offsetPos;
  public float Delay;
  public bool Showing;
  public LeanTweenType Tween = LeanTweenType.easeOutQuart;
  public float Length = 0.5f;

  private int _tweenId = -1;
  private LTDescr _tween => _tweenId == -1 ? null : LeanTween.description( _tweenId );

  private RectTransform _transform;
  private Vector2 _showPos;
  private Vector2 _hidePos;

  public Vector2 OffsetPos
  {
    get => _offsetPos;
    set
    {
      _offsetPos = value;
      ResetShowAndHide();
    }
  }

  private void Awake()
  {
    _transform = GetComponent<RectTransform>();

    ResetShowAndHide();
  }

  public void ResetShowAndHide()
  {
    if (_transform == null)
    {
      _transform = GetComponent<RectTransform>();
    }

    if (Showing)
    {
      _showPos = _transform.anchoredPosition;
      // Showing at (0,0) with OffsetPos (100,0) gives a hide position of (-100,0); hidden at
      // (0,0), the show position becomes (100,0).
      _hidePos = (_showPos - OffsetPos);
    }
    else
    {
      _hidePos = _transform.anchoredPosition;
      _showPos = (_hidePos + OffsetPos);
    }
  }

  public void Show( Action onComplete = null )
  {
    if ( Showing )
    {
      return;
    }

    if ( !gameObject.activeSelf )
    {
      // The object is activated before tweening so the slide is visible from its first frame.
      gameObject.SetActive( true );      
    }

    _tween?.cancel();

    if ( _transform == null )
    {
      return;
    }


    // Starting from the current position lets a reversal continue smoothly from wherever an
    // interrupted tween left the panel.
    Vector2 from = _transform.anchoredPosition;

    _tweenId = LeanTween.value( gameObject, a =>
      {
        _transform.anchoredPosition = a;
      }, from, _showPos, Length ).setOnComplete( onComplete ).setEase( Tween ).setDelay( Delay ).id;

    Showing = true;
  }

  public void Hide()
  {
    if ( !Showing )
    {
      return;
    }

    _tween?.cancel();

    Vector2 from = _transform.anchoredPosition;

    _tweenId = LeanTween.value( gameObject, a =>
      {
        _transform.anchoredPosition = a;
      }, from, _hidePos, Length ).setEase( Tween ).setDelay( Delay ).id;

    Showing = false;
  }
}
