/*
 * Rotates the object every frame by Speed degrees around the selected local axes, so the speed
 * depends on the frame rate.
 */
using UnityEngine;

public class Spin : MonoBehaviour 
{	
	public bool SpinAboutX;
	public bool SpinAboutY;
	public bool SpinAboutZ;
	public float Speed = 1.0f;
	
	Transform _myTransform;
	
	void Start()
	{
		_myTransform = transform;
	}
	
	void Update()
	{
		Vector3 a = new Vector3(
			SpinAboutX ? 1 : 0,
			SpinAboutY ? 1 : 0,
			SpinAboutZ ? 1 : 0);
		
		_myTransform.Rotate(a, Speed);
	}
}
