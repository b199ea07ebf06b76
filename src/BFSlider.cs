/*
 * Slides a RectTransform between HidePos and ShowPos by tweening anchoredPosition with LeanTween.
 * Show and Hide cancel any running tween, start a new one from the opposite end, and flip Showing
 * at once, so repeated calls in the same direction are ignored. SetIn and SetOut jump straight to
 * an end. Showing records the target state, not whether the tween has finished.
 */
using UnityEngine;
using System;

public class BFSlider : MonoBehaviour 
{
	public Vector3 ShowPos;
	public Vector3 HidePos;
	public LeanTweenType ShowTween = LeanTweenType.easeOutCubic;
	public LeanTweenType HideTween = LeanTweenType.easeOutCubic;
	public float Length = 0.5f;
	public float Delay = 0.0f;
	public bool Showing;
	public bool PositionOnStart = true;

	private RectTransform _transform;
	/// <summary>
	/// -1 means no tween has been started.
	/// </summary>
	private int _tweenId = -1;

	private LTDescr _tween
	{
		get { return (_tweenId != -1) ? LeanTween.description( _tweenId ) : null; }
	}

	public bool IsTweening
	{
		get { return (_tweenId != -1) ? LeanTween.isTweening( _tweenId ) : false; }
	}

	void Awake()
	{		
		_transform = GetComponent<RectTransform>();
		if (PositionOnStart)
		{
			SetInitialPosition();
		}
	}

	public void SetInitialPosition()
	{
		if (this != null && _transform != null)
		{
			_transform.anchoredPosition = Showing ? ShowPos : HidePos;
		}
	}

	public void Show( Action callback = null, float delayOverride = -1.0f )
	{
		if( Showing || _transform == null )
		{
			return;
		}
		
		// cancel any already existing...
		if( _tween != null )
		{
			_tween.cancel();
		}

		// A negative delayOverride, including the default -1, falls back to Delay; 0 forces no
		// delay.
		float delay = (delayOverride >= 0.0f) ? delayOverride : Delay;
		
		// Always starts from HidePos, so if a Hide tween was midway the panel jumps back to the
		// hidden end first.
		_tweenId = LeanTween.value( gameObject, ( Vector3 a ) => { _transform.anchoredPosition = a; }, HidePos, ShowPos, Length )
			.setEase( ShowTween )
			.setDelay( delay )
			.setOnComplete( () => { if( callback != null ) callback(); } )
			.id;

		Showing = true;
	}

	public void Hide( Action callback = null, float delayOverride = -1.0f )
	{
		if( !Showing || _transform == null )
		{
			return;
		}
		
		// cancel any already existing...
		if( _tween != null )
		{
			_tween.cancel();
		}

		float delay = (delayOverride >= 0.0f) ? delayOverride : Delay;
		
		_tweenId = LeanTween.value( gameObject, ( Vector3 a ) => { _transform.anchoredPosition = a; }, ShowPos, HidePos, Length )
			.setEase( HideTween )
			.setDelay( delay )
			.setOnComplete( () => { if( callback != null ) callback(); } )
			.id;

		Showing = false;
	}

	public void SetOut()
	{
		if (this == null || transform == null || _transform == null)
		{
			return;
		}
		// cancel any already existing...
		if( _tween != null )
		{
			_tween.cancel();
		}

		Showing = false;

		_transform.anchoredPosition = HidePos;
	}

	public void SetIn()
	{
		if (this == null || transform == null || _transform == null)
		{
			return;
		}
		// cancel any already existing...
		if( _tween != null )
		{
			_tween.cancel();
		}

		Showing = true;
		
		_transform.anchoredPosition = ShowPos;
	}

	void OnDestroy()
	{
		// Stops a tween that would otherwise keep writing to this RectTransform after it is
		// destroyed.
		LeanTween.cancel( gameObject, _tweenId );
	}
}
