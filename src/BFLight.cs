/*
 * Wraps a Unity Light and registers it in static lists while enabled, and by object name from
 * Awake to OnDestroy. On enable it snapshots the light's type, culling mask, range, intensity and
 * colour into public fields, and ApplyLightSettings writes range, intensity and colour back. It
 * also computes a light's screen-space bounds from its range.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>Use this component instead of a normal light - it exposes more shader properties (intensity/range/color) and 
/// automatically updates static lists of lights and active point lights</summary>
[RequireComponent(typeof(Light))]
public partial class BFLight : MonoBehaviour
{
	/// <summary>
	/// Lights holds every enabled instance; ActivePointLights holds those whose type was Point at
	/// enable time, and is the list BFCamera draws.
	/// </summary>
	public static List<BFLight> Lights = new List<BFLight>();
	public static List<BFLight> ActivePointLights = new List<BFLight>();
	/// <summary>
	/// Keyed by GameObject name; with two lights of the same name the later Awake wins, and
	/// OnDestroy of either removes the entry.
	/// </summary>
	public static Dictionary<string, BFLight> LightsByName = new Dictionary<string, BFLight>();
	
	public static bool EnableFastLighting = false;
	
	public bool AffectEnvironment;
	
	[HideInInspector] public Light Light;
	[HideInInspector] public LightType LightType;
	[HideInInspector] public Transform Transform;
	[HideInInspector] public LayerMask CullingMask;
	[HideInInspector] public float Intensity;
	[HideInInspector] public float Range;
	[HideInInspector] public Color Color;
	
	public Color TintMultiply = Color.white;
	public Color TintAdd = Color.black;
	
	public static void DisableAllLights()
	{
		// Iterates a copy because SetActive(false) runs OnDisable, which removes the light from
		// Lights.
		var tempList = new List<BFLight>(Lights);
		
		for ( int i = 0; i < tempList.Count; i++ )
		{
			BFLight source = tempList[i];
			if ( source != null && source.gameObject != null )
			{
				source.TintAdd = Color.black;
				source.TintMultiply = Color.white;
				source.gameObject.SetActive(false);
			}
		}
	}
	
	public void ApplyLightSettings()
	{
		if (Light != null)
		{
			Light.intensity = Intensity;
			Light.range = Range;
			Light.color = Color;
		}
	}
	
	/// <summary>
	/// Finds the two tangent points from the origin to a circle of radius r centred at p. Example:
	/// p = (0, 2) and r = 1 give delta = sqrt 3, sin 0.5 and points (0.866, 1.5) and (-0.866, 1.5).
	/// With p inside the circle the square root is of a negative number and the results are NaN.
	/// </summary>
	private static void GetAABBIntersection(Vector2 p, float r, out float x0, out float y0, out float x1, out float y1)
	{
		float r2 = r * r;
		float p2 = p.sqrMagnitude;
		float delta = Mathf.Sqrt( p2 - r2 );
		
		float invP = Mathf.Sqrt( p2 );
		float sinAlpha = r / invP;
		float cosAlpha = delta / invP;
		
		p = p / invP;
		
		x0 = (p.x * cosAlpha + p.y * sinAlpha) * delta;
		y0 = (p.y * cosAlpha - p.x * sinAlpha) * delta;
		
		x1 = (p.x * cosAlpha - p.y * sinAlpha) * delta;
		y1 = (p.y * cosAlpha + p.x * sinAlpha) * delta;
	}
	
	public static Rect CalculateScreenAABB(Camera camera, Light light)
	{
		Vector3 centerView = camera.worldToCameraMatrix.MultiplyPoint3x4( light.transform.position );
		
		Vector3 horizontalTop, horizontalBottom;
		GetHorizontalViewAABBIntersection( centerView, light.range, out horizontalTop, out horizontalBottom );
		
		Vector3 verticalLeft, verticalRight;
		GetVerticalViewAABBIntersection( centerView, light.range, out verticalLeft, out verticalRight );
		
		Vector3 screenTop = camera.WorldToScreenPoint( camera.cameraToWorldMatrix.MultiplyPoint3x4(horizontalTop) );
		Vector3 screenBottom = camera.WorldToScreenPoint( camera.cameraToWorldMatrix.MultiplyPoint3x4(horizontalBottom) );
		Vector3 screenLeft = camera.WorldToScreenPoint( camera.cameraToWorldMatrix.MultiplyPoint3x4(verticalLeft) );
		Vector3 screenRight = camera.WorldToScreenPoint( camera.cameraToWorldMatrix.MultiplyPoint3x4(verticalRight) );
		
		// The rect takes x from the top and bottom points and y from the left and right points, in
		// screen pixels.
		return new Rect( screenTop.x, screenLeft.y, screenBottom.x - screenTop.x, screenRight.y - screenLeft.y );
	}
	
	#region MonoBehavior

	private void Awake()
	{
		Light = GetComponent<Light>();
		Transform = transform;
		
		LightsByName[gameObject.name] = this;
	}

	private void OnEnable()
	{
		// Type and mask are read only here, so changing the Light's type while enabled does not
		// move it in or out of ActivePointLights.
		CullingMask = Light.cullingMask;
		LightType = Light.type;
		Lights.Add(this);
		if (LightType == LightType.Point)
		{
			ActivePointLights.Add(this);
		}
		Range = Light.range;
		Intensity = Light.intensity;
		Color = Light.color;
	}

	private void OnDisable()
	{
		Lights.Remove(this);
		ActivePointLights.Remove( this );
	}
	
	private void OnDestroy()
	{
		LightsByName.Remove(gameObject.name);
	}

	#endregion
}	
