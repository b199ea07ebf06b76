/*
 * Renders the attached camera into an off-screen texture sized by a render ratio and a size cap. A
 * hidden helper camera then uses a command buffer to copy that texture to the screen after
 * everything else. In deferred lighting mode a second hidden, inactive camera copies the main
 * camera each frame and renders scene normals and depth with a replacement shader. Point lights
 * are then drawn as scaled meshes into a light buffer, which is exposed as a global texture and
 * shader keyword only between the main camera's pre-render and post-render. Depth texture modes
 * are reference counted and applied lazily, and OnDisable destroys both hidden cameras, their
 * textures and the light material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
public class BFCamera : MonoBehaviour
{
	/// <summary>Which render path should effective cameras use?</summary>
	public enum RenderMode
	{
		/// <summary>Use the mode specified in BFRenderSettings.</summary>
		Default,
		/// <summary>Forward rendering, no dynamic lights except for a single directional light. Other lights are vertex lit.</summary>
		Forward,
		/// <summary>Deferred lighting mode - lights are rendered into a light buffer and then combined before post-processing.</summary>
		DeferredLighting,
	}
	
	/// <summary>
	/// Static setting used by every instance whose Mode is Default; the other Default statics below
	/// are read under the same condition.
	/// </summary>
	public static RenderMode DefaultMode = RenderMode.DeferredLighting;
	/// <summary>
	/// Fraction of the screen size used for the main camera's off-screen target; 0.5 on a 1920x1080
	/// screen gives 960x540 before the size cap.
	/// </summary>
	[Range(0.0f, 1.0f)] public float FrameBufferRenderRatio = 1.0f;
	public static float DefaultFrameBufferRenderRatio = 1.0f;
	/// <summary>
	/// Extra scale applied on top of the frame buffer ratio for the light, depth and normal
	/// buffers; 0.5 with a frame ratio of 0.5 makes them a quarter of the screen size in each
	/// direction.
	/// </summary>
	[Range(0.0f, 1.0f)] public float LightBufferRenderRatio = 1.0f;
	public static float DefaultLightBufferRenderRatio = 1.0f;
	/// <summary>
	/// Layers the hidden deferred camera draws in its normals pass; the value 1 selects only layer
	/// 0.
	/// </summary>
	public LayerMask DeferredLightingCullingMask = 1;
	
	public RenderMode Mode;
	
	/// <summary>
	/// Upper bound in pixels for the off-screen target width; zero or less leaves the screen width
	/// as the only bound.
	/// </summary>
	public int MaxRenderTargetWidth;
	public static int DefaultMaxRenderTargetWidth;
	public  int MaxRenderTargetHeight;
	public static int DefaultMaxRenderTargetHeight;
	
	// render the given renderer with this shader to output depth and normals
	public Shader NormalsShader;
	public Shader LightingShader;
	
	public Mesh PointLightMesh;
	
	/// <summary>
	/// Counts of outstanding enable requests per depth mode; the matching flag stays set on the
	/// camera while its count is at least 1.
	/// </summary>
	private int _depthAndNormalsModeRefCount;
	private int _depthModeRefCount;
	/// <summary>
	/// Set when a count changes, so UpdateDepthTextureMode rewrites the camera flags only then.
	/// </summary>
	private bool _isDepthTextureModeDirty;

	private Camera _camera;
	/// <summary>
	/// Hidden, inactive camera that renders only when called manually for the normals pass; it is
	/// created on the first deferred pre-render.
	/// </summary>
	private Camera _deferredLightingCamera;
	
	/// <summary>
	/// Hidden camera with an empty culling mask whose only visible output is the command buffer
	/// blit of _renderTexture.
	/// </summary>
	private Camera _blitCamera;
	private CommandBuffer _finalBlitCommands;
	
	/// <summary>
	/// Off-screen target assigned to the main camera; it is rebuilt whenever the computed size
	/// changes.
	/// </summary>
	private RenderTexture _renderTexture;
	private RenderTexture _lightBufferRenderTexture;
	/// <summary>
	/// Same size as the light and normal buffers; its depth buffer is written by the normals pass
	/// and reused as the depth target when drawing lights.
	/// </summary>
	private RenderTexture _depthBufferRenderTexture;
	private RenderTexture _normalBufferRenderTexture;

	private Material _lightBufferMaterial;
	
	public Camera Camera
	{
		get
		{
			return _camera;
		}
	}
	
	/// <summary>
	/// Resolves Default to the static DefaultMode, so callers get Forward or DeferredLighting
	/// unless DefaultMode itself is Default.
	/// </summary>
	public RenderMode CurrentMode
	{
		get
		{
			return Mode == RenderMode.Default ? DefaultMode : Mode;
		}
	}
	
	/// <summary>
	/// The condition tests Mode, not CurrentMode: an instance left on Default reads every size
	/// setting from the statics, and any other mode reads its own fields.
	/// </summary>
	public float CurrentFrameBufferRenderRatio
	{
		get
		{
			return Mode == RenderMode.Default ? DefaultFrameBufferRenderRatio : FrameBufferRenderRatio;
		}
	}
	public float CurrentLightBufferRenderRatio
	{
		get
		{
			return Mode == RenderMode.Default ? DefaultLightBufferRenderRatio : LightBufferRenderRatio;
		}
	}
	
	public int CurrentMaxRenderTargetWidth
	{
		get
		{
			return Mode == RenderMode.Default ? DefaultMaxRenderTargetWidth : MaxRenderTargetWidth;
		}
	}
	public int CurrentMaxRenderTargetHeight
	{
		get
		{
			return Mode == RenderMode.Default ? DefaultMaxRenderTargetHeight : MaxRenderTargetHeight;
		}
	}
	
	/// <summary>
	/// Each call for Depth or DepthNormals is meant to be balanced by a DisableDepthTextureMode
	/// call with the same mode; other modes change no count.
	/// </summary>
	public void EnableDepthTextureMode( DepthTextureMode mode )
	{
		switch ( mode )
		{
		case DepthTextureMode.Depth:
			_depthModeRefCount++;
			_isDepthTextureModeDirty = true;
			break;
		case DepthTextureMode.DepthNormals:
			_depthAndNormalsModeRefCount++;
			_isDepthTextureModeDirty = true;
			break;
		}
		
		// Applied at once when the camera exists; if Awake has not run yet, the dirty flag holds
		// the change until the next LateUpdate.
		UpdateDepthTextureMode();
	}
	
	public void DisableDepthTextureMode( DepthTextureMode mode )
	{
		switch ( mode )
		{
		case DepthTextureMode.Depth:
			_depthModeRefCount--;
			_isDepthTextureModeDirty = true;
			break;
		case DepthTextureMode.DepthNormals:
			_depthAndNormalsModeRefCount--;
			_isDepthTextureModeDirty = true;
			break;
		}
		
		UpdateDepthTextureMode();
	}
	
	#region MonoBehaviour
	
	private void Awake()
	{
		_camera = GetComponent<Camera>();
	}

	/// <summary>
	/// Destroying the hidden cameras here lets LateUpdate and the next deferred pre-render build
	/// them again after the component is re-enabled.
	/// </summary>
	private void OnDisable()
	{
		ReleaseBlitCamera();
		ReleaseDeferredLightingCamera();
	}
	
	private void LateUpdate()
	{
		UpdateDepthTextureMode();

		UpdateBlitCamera();
	}
	
	/// <summary>
	/// Forward mode needs no extra work, so only the deferred path is dispatched here and in
	/// OnPostRender.
	/// </summary>
	private void OnPreRender()
	{
		switch (CurrentMode)
		{
		case RenderMode.DeferredLighting:
			OnPreRenderDeferredLighting();
			break;
		}
	}
	
	private void OnPostRender()
	{
		switch (CurrentMode)
		{
		case RenderMode.DeferredLighting:
			OnPostRenderDeferredLighting();
			break;
		}
	}
	
	#endregion

	#region Depth Texture Mode

	private void UpdateDepthTextureMode()
	{
		// Each flag is cleared or set on its own, so other bits already on depthTextureMode are
		// kept.
		if (_camera != null && _isDepthTextureModeDirty)
		{
			if (_depthAndNormalsModeRefCount < 1)
			{
				_camera.depthTextureMode &= ~DepthTextureMode.DepthNormals;
			}
			else
			{
				_camera.depthTextureMode |= DepthTextureMode.DepthNormals;
			}
			
			if (_depthModeRefCount < 1)
			{
				_camera.depthTextureMode &= ~DepthTextureMode.Depth;
			}
			else
			{
				_camera.depthTextureMode |= DepthTextureMode.Depth;
			}

			_isDepthTextureModeDirty = false;
		}
	}

	#endregion

	#region Blit Camera
	
	private void UpdateBlitCamera()
	{
		// The blit camera is left active, so it renders every frame; with cullingMask 0 it draws
		// no objects, only its clear and the AfterEverything command buffer.
		if (_blitCamera == null)
		{
			GameObject blitCameraObject = new GameObject("BlitCamera");
			// HideAndDontSave keeps the helper out of the hierarchy and out of saved scenes;
			// parenting with worldPositionStays false places it at this camera's transform.
			blitCameraObject.hideFlags = HideFlags.HideAndDontSave;
			blitCameraObject.transform.SetParent(transform, false);

			_blitCamera = blitCameraObject.AddComponent<Camera>();
			_blitCamera.useOcclusionCulling = false;
			_blitCamera.cullingMask = 0;
			_blitCamera.clearFlags = CameraClearFlags.SolidColor;
			_blitCamera.backgroundColor = Color.black;
		}
		
		UpdateBlitRenderTexture();
	}
	
	private void ReleaseBlitCamera()
	{
		if (_blitCamera != null)
		{
			// The command buffer was attached to the destroyed camera, so its reference is dropped
			// too and UpdateBlitCameraCommandBuffer will make a new one.
			DestroyImmediate(_blitCamera.gameObject);
			_blitCamera = null;
			_finalBlitCommands = null;
		}
		
		ReleaseBlitRenderTexture();
	}

	private void UpdateBlitRenderTexture()
	{
		float frameBufferRenderRatio = CurrentFrameBufferRenderRatio;
		
		int maxWidth = CurrentMaxRenderTargetWidth;
		int maxHeight = CurrentMaxRenderTargetHeight;
		
		// Example: a 1920 px wide screen at ratio 0.5 gives 960; with a max width of 800 the clamp
		// yields 800, and a ratio of 0 still yields at least 1.
		int width = Mathf.Clamp((int) ( Screen.width * frameBufferRenderRatio ), 1, (maxWidth > 0 ? maxWidth : Screen.width));
		int height = Mathf.Clamp( (int)( Screen.height * frameBufferRenderRatio ), 1, (maxHeight > 0 ? maxHeight : Screen.height));
		
		// Recreating the texture also rebuilds the command buffer, because the recorded blit names
		// the old texture.
		if ( _renderTexture == null || _renderTexture.width != width || _renderTexture.height != height )
		{
			ReleaseBlitRenderTexture();
			
			_renderTexture = new RenderTexture( width, height, 24, RenderTextureFormat.ARGB32 );
			_renderTexture.Create();

			UpdateBlitCameraCommandBuffer();
		}
		
		// Assigned on every call so the main camera renders into the texture that the blit camera
		// copies to the screen.
		_camera.targetTexture = _renderTexture;
	}
	
	private void ReleaseBlitRenderTexture()
	{
		if ( _renderTexture != null )
		{
			_renderTexture.Release();
			_renderTexture = null;
			// Restores on-screen rendering for the main camera once its texture is gone.
			_camera.targetTexture = null;
		}
	}
	
	private void UpdateBlitCameraCommandBuffer()
	{
		if ( _finalBlitCommands == null )
		{
			_finalBlitCommands = new CommandBuffer();
			_blitCamera.AddCommandBuffer( CameraEvent.AfterEverything, _finalBlitCommands );
		}
		else
		{
			_finalBlitCommands.Clear();
		}
		
		if ( _renderTexture != null )
		{
			// The null texture cast resets the active target before the blit writes _renderTexture
			// into the blit camera's own target.
			_finalBlitCommands.SetRenderTarget((RenderTargetIdentifier)(Texture) null);
			_finalBlitCommands.Blit(_renderTexture, BuiltinRenderTextureType.CameraTarget);
		}
	}

	#endregion

	#region Deferred Lighting

	private void OnPreRenderDeferredLighting()
	{
		UpdateDeferredLightingCamera();
		
		// The hidden camera and material are prepared before this check, so a later frame can
		// succeed once both shaders are assigned; returning here leaves the keyword and light
		// buffer global unset for this frame.
		if ( _lightBufferMaterial == null || NormalsShader == null || LightingShader == null )
		{
			return;
		}
		
		List<BFLight> lights = BFLight.ActivePointLights;
		if (lights == null || lights.Count == 0)
		{
			return;
		}
		
		RenderTexture depthBuffer = _depthBufferRenderTexture;
		RenderTexture normalBuffer = _normalBufferRenderTexture;
		RenderTexture lightBuffer = _lightBufferRenderTexture;
		
		// Normals go to the colour buffer and depth to the separate depth texture;
		// RenderWithShader picks replacement subshaders by each material's RenderType tag.
		_deferredLightingCamera.SetTargetBuffers(normalBuffer.colorBuffer, depthBuffer.depthBuffer);
		_deferredLightingCamera.RenderWithShader(NormalsShader, "RenderType");
		
		DrawPointLights(lights, _deferredLightingCamera, lightBuffer, depthBuffer, normalBuffer, _lightBufferMaterial, PointLightMesh);

		// Published only for the main camera's own render; OnPostRenderDeferredLighting clears
		// both so cameras rendered later do not see this buffer.
		Shader.SetGlobalTexture("_BFLightBuffer", lightBuffer);
		Shader.EnableKeyword("BF_DEFERRED_LIGHTING");
	}
	
	private void OnPostRenderDeferredLighting()
	{
		Shader.SetGlobalTexture("_BFLightBuffer", null);
		Shader.DisableKeyword("BF_DEFERRED_LIGHTING");
	}

	private void UpdateDeferredLightingCamera()
	{
		if (_deferredLightingCamera == null)
		{
			GameObject normalsCameraObject = new GameObject( "DeferredCamera" );
			normalsCameraObject.hideFlags = HideFlags.HideAndDontSave;
			normalsCameraObject.transform.SetParent(transform, false);
			normalsCameraObject.SetActive( false );

			_deferredLightingCamera = normalsCameraObject.AddComponent<Camera>();
		}
		if (_lightBufferMaterial == null && LightingShader != null)
		{
			_lightBufferMaterial = new Material(LightingShader);
		}

		// CopyFrom runs every frame so the normals pass follows the main camera's transform and
		// projection; the overrides after it must come after the copy or they would be
		// overwritten.
		_deferredLightingCamera.CopyFrom( _camera );
		_deferredLightingCamera.renderingPath = RenderingPath.Forward;
		_deferredLightingCamera.clearFlags = CameraClearFlags.SolidColor;
		_deferredLightingCamera.backgroundColor = Color.black;
		_deferredLightingCamera.useOcclusionCulling = false;
		_deferredLightingCamera.opaqueSortMode = OpaqueSortMode.NoDistanceSort;
		_deferredLightingCamera.cullingMask = DeferredLightingCullingMask;
		
		UpdateDeferredLightingRenderTextures();
	}
	
	private void ReleaseDeferredLightingCamera()
	{
		if ( _deferredLightingCamera != null )
		{
			DestroyImmediate( _deferredLightingCamera.gameObject );
			_deferredLightingCamera = null;
		}
		if ( _lightBufferMaterial != null )
		{
			DestroyImmediate( _lightBufferMaterial );
			_lightBufferMaterial = null;
		}
		
		ReleaseDeferredLightingRenderTextures();
	}
	
	private void UpdateDeferredLightingRenderTextures()
	{
		// Example: frame ratio 0.5 and light ratio 0.5 on a 1920x1080 screen give 480x270; a max
		// width of 800 caps the width at 800 * 0.5 = 400.
		float renderRatio = CurrentFrameBufferRenderRatio * CurrentLightBufferRenderRatio;
		
		int lightBufferMaxWidth = (int)(CurrentMaxRenderTargetWidth * CurrentLightBufferRenderRatio);
		int lightBufferMaxHeight = (int)(CurrentMaxRenderTargetHeight * CurrentLightBufferRenderRatio);
		
		int width = Mathf.Clamp((int) ( Screen.width * renderRatio ), 1, (lightBufferMaxWidth > 0 ? lightBufferMaxWidth : Screen.width));
		int height = Mathf.Clamp( (int)( Screen.height * renderRatio ), 1, (lightBufferMaxHeight > 0 ? lightBufferMaxHeight : Screen.height));
		
		// The three buffers are always created and released together, so checking the light buffer
		// alone covers all three.
		if ( _lightBufferRenderTexture == null || _lightBufferRenderTexture.width != width || _lightBufferRenderTexture.height != height )
		{
			ReleaseDeferredLightingRenderTextures();

			_lightBufferRenderTexture = new RenderTexture( width, height, 0, RenderTextureFormat.ARGB32 );
			_lightBufferRenderTexture.Create();

			_depthBufferRenderTexture = new RenderTexture( width, height, 8, RenderTextureFormat.Depth );
			_depthBufferRenderTexture.Create();

			_normalBufferRenderTexture = new RenderTexture( width, height, 0, RenderTextureFormat.ARGB32 );
			_normalBufferRenderTexture.Create();
		}
	}
	
	private void ReleaseDeferredLightingRenderTextures()
	{
		if ( _lightBufferRenderTexture != null )
		{
			_lightBufferRenderTexture.Release();
			_lightBufferRenderTexture = null;

			_depthBufferRenderTexture.Release();
			_depthBufferRenderTexture = null;

			_normalBufferRenderTexture.Release();
			_normalBufferRenderTexture = null;
		}
	}

	/// <summary>Render the given lights using the given light buffer and depth buffer, using the given material and camera to set up the frustum</summary>
	/// <remarks>It would be nice to have a material property block instead of setting the material for each light, but that's only available in Unity 5</remarks>
	private static void DrawPointLights(List<BFLight> lights, Camera camera, RenderTexture lightBuffer, RenderTexture depthBuffer, RenderTexture normalBuffer, Material material, Mesh mesh)
	{
		// DiscardContents marks the old contents as not needed, since the colour is cleared just
		// below.
		lightBuffer.DiscardContents();
		
		// setup shader vars
		Shader.SetGlobalTexture("_CameraDepthTexture", depthBuffer);
		Shader.SetGlobalTexture("_CameraNormalsTexture", normalBuffer);
		
		Graphics.SetRenderTarget(lightBuffer.colorBuffer, depthBuffer.depthBuffer);
		// Only colour is cleared, to white; depth from the normals pass stays in the shared depth
		// buffer for the light meshes to test against.
		GL.Clear(false, true, Color.white);
		
		GL.PushMatrix();

		// Loading the camera's projection and view matrices lets the meshes below be drawn with
		// world-space model matrices outside a camera render.
		GL.LoadProjectionMatrix(camera.projectionMatrix);
		GL.LoadIdentity();
		GL.MultMatrix(camera.worldToCameraMatrix);
			
		for ( int i = 0; i < lights.Count; i++ )
		{
			Light l = lights[i].Light;
			Vector3 pos = l.transform.position;
			// Light colour is premultiplied by intensity and w stays 0; colour (1, 0.5, 0) at
			// intensity 2 gives (2, 1, 0, 0).
			Vector4 color = new Vector4();
			color.x = l.color.r * l.intensity;
			color.y = l.color.g * l.intensity;
			color.z = l.color.b * l.intensity;
			material.SetVector("_BFLightColor", color);
			// w carries the inverse squared range: range 4 gives 1/16 = 0.0625, and a range of 0
			// gives infinity.
			material.SetVector("_BFLightPosition", new Vector4(pos.x, pos.y, pos.z, 1.0f / (l.range * l.range)));
			material.SetPass(0);
			// The mesh is scaled uniformly by range around the light's position; SetPass comes
			// before each draw because the material's vectors change per light.
			Graphics.DrawMeshNow(mesh, Matrix4x4.TRS(l.transform.position, Quaternion.identity, Vector3.one * l.range));
		}
		
		GL.PopMatrix();
	}
	
	#endregion
}	
