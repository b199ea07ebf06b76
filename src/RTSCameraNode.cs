/*
 * A camera waypoint whose TweenTime sets how long moving to it takes. It disables its Camera at
 * start.
 */
using UnityEngine;

public class RTSCameraNode : MonoBehaviour
{
	[Range(0.0f, 20.0f)]
	public float TweenTime	= 1.0f;

	void Start()
	{
		Camera camera = gameObject.GetComponent<Camera>();
		camera.enabled = false;
	}
	
	void Update()
	{
	}
}
