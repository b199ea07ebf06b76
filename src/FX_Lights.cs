using UnityEngine;

[RequireComponent (typeof (Light))]

public class FX_Lights : MonoBehaviour
{
	private Light thisLight;
	private float time;
	private float intensity;
	
	[Range (0.0f, 8.0f)]
	public float intensityAmplitude = 5.0f;
	[Range (0.0f, 10.0f)]
	public float intensitySpeed = 10.0f;

	void Start ()
	{
        thisLight = GetComponent (typeof (Light)) as Light;

        if (thisLight)
            intensity = thisLight.intensity;

        // A random start from 0 to 30 s keeps lights with equal settings out of step.
        time = Random.value * 30.0f;	
	}
	
	void Update ()
	{
		if (!thisLight) { return; }
		
		// Time wraps at 60 s; noise of about 0 to intensityAmplitude adds to the start intensity,
		// clamped to 1..1000, so 2 + 0.4 * 5 gives 4.
		time += Time.deltaTime; //set time based on deltaTime

		//make time between 0 - 60
		time = Mathf.Repeat (time, 60.0f);
		
		//vary intensity
		float noise = Mathf.PerlinNoise (100.0f, time * intensitySpeed) * intensityAmplitude;
		
		//update held light gameobject values based on our lights original intensity and the noise values
		thisLight.intensity = Mathf.Clamp (intensity + noise, 1.0f, 1000.0f);
	}
}
