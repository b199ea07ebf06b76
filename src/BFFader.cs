/*
 * Fades a CanvasGroup between HideOpacity and ShowOpacity with a single LeanTween whose id is
 * kept, so a new Show or Hide cancels the running one. Show sets interactivity immediately, while
 * a tweened Hide changes it only when the fade completes. SetIn and SetOut jump straight to full
 * or zero alpha without tweening.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent( typeof( CanvasGroup ) )]
public class BFFader : MonoBehaviour
{
  public float HideOpacity;
  public float Delay;
  public bool Showing;
  public float ShowOpacity = 1f;
  public float Length = 0.5f;

  int _tweenId = -1;
  LTDescr _tween { get { return _tweenId != -1 ? LeanTween.description( _tweenId ) : null; } }
  public bool IsTweening { get { return _tweenId != -1 ? LeanTween.isTweening( _tweenId ) : false; } }

  private CanvasGroup _canvasGroup;


  private void Awake()
  {
    _canvasGroup = GetComponent<CanvasGroup>();
  }

  /// <summary>
  /// The initial alpha is applied in Start, after Awake has fetched _canvasGroup.
  /// </summary>
  private void Start()
  {
    _canvasGroup.alpha = Showing ? ShowOpacity : HideOpacity;
    ToggleInteractive( Showing );
  }

  public void Show( Action onComplete = null, bool interactiveOverride = true )
  {
    // Showing blocks repeated calls; the this == null test catches a destroyed component.
    if ( Showing || this == null || this.gameObject == null || _canvasGroup == null )
    {
      return;
    }
    
    _tween?.cancel();

    ToggleInteractive( interactiveOverride );

    if ( Length > 0f )
    {
      _tweenId = LeanTween.value( this.gameObject, a =>
        {
          if ( _canvasGroup != null ) _canvasGroup.alpha = a;
        }, HideOpacity, ShowOpacity, Length ).setOnStart(
        () =>
        {
          // The object is activated when the tween begins, after Delay, so an inactive fader
          // appears only then.
          gameObject.SetActive( true );
        }).setOnComplete( onComplete ).setDelay( Delay ).id;
    } else
    {
      _canvasGroup.alpha = 1f;
      if ( onComplete != null ) onComplete();
    }

    Showing = true;
  }

  public void Hide( Action onComplete = null, bool interactiveOverride = false )
  {
    if ( !Showing || this == null || this.gameObject == null || _canvasGroup == null )
    {
      return;      
    }

    _tween?.cancel();
    
    if ( Length > 0f )
    {
      _tweenId = LeanTween.value( this.gameObject, a =>
        {
          if ( _canvasGroup != null ) _canvasGroup.alpha = a;
        }, ShowOpacity, HideOpacity, Length ).setDelay( Delay ).setOnComplete(() =>
          {
            // The element stays interactive throughout the fade-out, and a Hide cancelled mid-fade
            // never applies interactiveOverride.
            ToggleInteractive( interactiveOverride );
            if ( onComplete != null ) onComplete();
          }).id;
    } else
    {
      // The immediate path uses 0 rather than HideOpacity, just as Show's immediate path uses 1
      // rather than ShowOpacity.
      _canvasGroup.alpha = 0f;
      ToggleInteractive( interactiveOverride );
      if ( onComplete != null ) onComplete();
    }

    Showing = false;
  }

  public void SetIn()
  {
    if ( Showing )
    {
      return;
    }
    
    _tween?.cancel();

    Showing = true;

    // SetIn leaves interactivity as it is, unlike SetOut, which disables it.
    if ( _canvasGroup != null ) _canvasGroup.alpha = 1f;
  }

  public void SetOut()
  {
    if ( !Showing )
    {
      return;
    }

    ToggleInteractive( false );

    _tween?.cancel();

    Showing = false;

    if ( _canvasGroup != null ) _canvasGroup.alpha = 0f;
  }

  private void ToggleInteractive( bool interactive )
  {
    if ( _canvasGroup == null )
    {
      return;
    }
    _canvasGroup.blocksRaycasts = interactive;
    _canvasGroup.interactable = interactive;
  }
}
