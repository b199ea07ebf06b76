/*
 * Drives SourceCamera through the list of RTSCameraNode waypoints. The StepForward, StepBack and
 * PlayOnce booleans act as one-shot triggers that Update clears and then acts on. Each step snaps
 * the camera to a node whose TweenTime is zero, or else tweens position, rotation and field of
 * view there with LeanTween. While playing, the end of the move tween calls OnComplete, which
 * advances to the next node until the list wraps.
 */
using System.Collections.Generic;
using UnityEngine;

public class RTSCameraManager : MonoBehaviour
{
	public Camera SourceCamera;

	public List<RTSCameraNode> Nodes;

	public bool StepForward = false;
	public bool StepBack = false;
	public bool PlayOnce = false;

	protected Transform mOriginalTransform;
	protected float mOriginalFov;

	protected int mCurrentNodeIdx = 0;
	protected bool mPlaying = false;

	/// <summary>
	/// Id of the current move tween, or -1 when there is none. Only this tween carries the
	/// OnComplete callback.
	/// </summary>
	protected int mReferenceTween = -1;

	void Start()
	{
		if( SourceCamera != null )
		{
			mOriginalTransform = SourceCamera.gameObject.transform;
			mOriginalFov = SourceCamera.fieldOfView;
		}
	}

	/// <summary>
	/// Copies the node's position, rotation, scale and, optionally, the field of view of the node's
	/// own Camera, which each node must have.
	/// </summary>
	void SetProperties( int nodeIdx, bool useFov = true )
	{
		Transform cameraTransform = SourceCamera.gameObject.transform;
		Transform nodeTransform = Nodes[ nodeIdx ].gameObject.transform;
		cameraTransform.position = nodeTransform.position;
		cameraTransform.rotation = nodeTransform.rotation;
		cameraTransform.localScale = nodeTransform.localScale;

		if( useFov )
		{
			SourceCamera.fieldOfView = Nodes[ nodeIdx ].GetComponent<Camera>().fieldOfView;
		}
	}

	void UpdateFov( float val )
	{
		SourceCamera.fieldOfView = val;
	}

	void TweenToNode( RTSCameraNode node )
	{
		// Detaching the callback from the previous move tween keeps it from also advancing the
		// sequence if it still completes.
		if( mReferenceTween != -1 )
		{
			LTDescr description = LeanTween.description( mReferenceTween );
			if( description != null )
			{
				description.onComplete -= OnComplete;
			}
		}
		mReferenceTween = LeanTween.move( SourceCamera.gameObject, node.gameObject.transform.position, node.TweenTime ).setEase( LeanTweenType.easeInOutQuad ).id;
		LeanTween.rotate( SourceCamera.gameObject, node.gameObject.transform.eulerAngles, node.TweenTime ).setEase( LeanTweenType.easeInOutQuad );
		LeanTween.value( SourceCamera.gameObject, UpdateFov, SourceCamera.fieldOfView, node.GetComponent<Camera>().fieldOfView, node.TweenTime ).setEase( LeanTweenType.easeInOutQuad );

		LTDescr tweenDescr = LeanTween.description( mReferenceTween );
		tweenDescr.onComplete += OnComplete;
	}

	void PrevNode( bool instant = false )
	{
		--mCurrentNodeIdx;
		if( mCurrentNodeIdx < 0 )
		{
			// Stepping back from node 0 wraps to the last node.
			mCurrentNodeIdx = Nodes.Count - 1;
		}
		RTSCameraNode node = Nodes[ mCurrentNodeIdx ] as RTSCameraNode;

		if( node.TweenTime == 0.0f )
		{
			instant = true;
		}
		if( instant )
		{
			SetProperties( mCurrentNodeIdx );
			if( mPlaying )
			{
				NextNode();
			}
		}
		else
		{
			TweenToNode( node );
		}
	}

	void NextNode( bool instant = false )
	{
		++mCurrentNodeIdx;
		// Running past the last node stops playback and returns to node 0. With three nodes, a
		// play visits 1, 2 and then 0, and ends there. Nodes needs at least one entry.
		if( mCurrentNodeIdx >= Nodes.Count )
		{
			mPlaying = false;
			mCurrentNodeIdx = 0;
		}
		RTSCameraNode node = Nodes[ mCurrentNodeIdx ] as RTSCameraNode;

		if( node.TweenTime == 0.0f )
		{
			instant = true;
		}
		if( instant )
		{
			SetProperties( mCurrentNodeIdx );
			// While playing, a zero-time node moves on at once, so several snap nodes in a row are
			// passed in the same frame. The chain ends when the wrap clears mPlaying.
			if( mPlaying )
			{
				NextNode();
			}
		}
		else
		{
			TweenToNode( node );
		}
	}

	void OnComplete()
	{
		if( mPlaying )
		{
			if( mReferenceTween != -1 )
			{
				LTDescr description = LeanTween.description( mReferenceTween );
				if( description != null )
				{
					description.onComplete -= OnComplete;
				}
			}
			NextNode();
		}
	}

	void OnGUI()
	{
	}
	
	void Update ()
	{
		if( StepForward )
		{
			StepForward = false;
			NextNode();
		}
		if( StepBack )
		{
			StepBack = false;
			PrevNode();
		}
		if( PlayOnce )
		{
			PlayOnce = false;
			// Setting index 0 before NextNode means playback starts by moving to node 1.
			mCurrentNodeIdx = 0;
			mPlaying = true;
			NextNode();
		}
	}
}
