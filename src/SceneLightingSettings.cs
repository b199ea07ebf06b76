/*
 * Stores ambient, reflection and skybox values and copies them into Unity's global RenderSettings
 * through ApplySettings. Other code can call ApplySettings once to switch a scene's lighting. With
 * UpdateWhileRunning set, the values are reapplied every frame, so inspector edits show while the
 * game runs.
 */
using UnityEngine;

public class SceneLightingSettings : MonoBehaviour
{
	public Color AmbientSkyColor;
	public Color AmbientEquatorColor;
	public Color AmbientGroundColor;
	public float AmbientIntensity;
	public UnityEngine.Rendering.AmbientMode AmbientMode;
	public UnityEngine.Rendering.SphericalHarmonicsL2 AmbientProbe;
	public Cubemap CustomReflection;
	public UnityEngine.Rendering.DefaultReflectionMode DefaultReflectionMode;
	public int ReflectionBounces;
	public float ReflectionIntensity;
	public Material Skybox;

	public bool UpdateWhileRunning = false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// While this is on, these values overwrite any other change to RenderSettings every frame.
		if( UpdateWhileRunning )
		{
			ApplySettings();
		}
	}

	public void ApplySettings()
	{
		RenderSettings.ambientEquatorColor = AmbientEquatorColor;
		RenderSettings.ambientGroundColor = AmbientGroundColor;
		RenderSettings.ambientIntensity = AmbientIntensity;
		RenderSettings.ambientMode = AmbientMode;
		// The ambient probe is set after ambientMode and the colours, and Skybox is assigned last.
		RenderSettings.ambientProbe = AmbientProbe;
		RenderSettings.ambientSkyColor = AmbientSkyColor;
		RenderSettings.customReflection = CustomReflection;
		RenderSettings.defaultReflectionMode = DefaultReflectionMode;
		RenderSettings.reflectionBounces = ReflectionBounces;
		RenderSettings.reflectionIntensity = ReflectionIntensity;
		RenderSettings.skybox = Skybox;
	}
}
