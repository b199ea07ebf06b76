// Stands in for the Unity engine: cameras, renderers, materials, textures, meshes, lights, render settings and the audio listener.
// Nothing is drawn; every value set is kept so that code reading it back gets it.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit = 0,
        Forward = 1,
        DeferredLighting = 2,
        DeferredShading = 3
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightmapsMode
    {
        NonDirectional = 0,
        CombinedDirectional = 1
    }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
        MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8
    }

    /// <summary>A set of layers as a bit mask.</summary>
    public partial struct LayerMask
    {
        int mMask;

        public int value
        {
            get { return mMask; }
            set { mMask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.mMask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m = new LayerMask();
            m.mMask = intVal;
            return m;
        }
    }

    /// <summary>Base of textures: a size.</summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Cubemap : Texture
    {
    }

    /// <summary>A colour or depth buffer of a render texture.</summary>
    public struct RenderBuffer
    {
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public RenderBuffer colorBuffer
        {
            get { return new RenderBuffer(); }
        }

        public RenderBuffer depthBuffer
        {
            get { return new RenderBuffer(); }
        }

        public bool Create()
        {
            return true;
        }

        public void Release()
        {
        }

        public void DiscardContents()
        {
        }
    }

    /// <summary>A picture from an atlas.</summary>
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }

    /// <summary>A shader, known by name; property names map to stable ids.</summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> sIds = new Dictionary<string, int>();
        static readonly HashSet<string> sGlobalKeywords = new HashSet<string>();
        static readonly Dictionary<string, Texture> sGlobalTextures = new Dictionary<string, Texture>();

        public static int PropertyToID(string name)
        {
            lock (sIds)
            {
                int id;
                if (!sIds.TryGetValue(name, out id))
                {
                    id = sIds.Count + 1;
                    sIds[name] = id;
                }
                return id;
            }
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
            sGlobalTextures[name] = value;
        }

        public static void EnableKeyword(string keyword)
        {
            sGlobalKeywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            sGlobalKeywords.Remove(keyword);
        }
    }

    /// <summary>Shader property values by id; shared by Material and MaterialPropertyBlock.</summary>
    internal class PropertyValues
    {
        internal readonly Dictionary<int, object> mValues = new Dictionary<int, object>();

        internal T Get<T>(int id, T fallback)
        {
            object v;
            return mValues.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        internal void Set(int id, object value)
        {
            mValues[id] = value;
        }
    }

    /// <summary>A shader plus its property values and keywords.</summary>
    public class Material : Object
    {
        [NonSerialized] PropertyValues mProps = new PropertyValues();
        [NonSerialized] HashSet<string> mKeywords = new HashSet<string>();
        static readonly int sColor = Shader.PropertyToID("_Color");

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            foreach (KeyValuePair<int, object> pair in source.mProps.mValues)
            {
                mProps.Set(pair.Key, pair.Value);
            }
            mKeywords.UnionWith(source.mKeywords);
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor(sColor); }
            set { SetColor(sColor, value); }
        }

        public bool HasProperty(int nameID)
        {
            // True only once a value has been set on this material or copied into it. Unity
            // instead answers whether the material's shader declares the property, whether or not
            // a value was ever set.
            return mProps.mValues.ContainsKey(nameID);
        }

        public void EnableKeyword(string keyword)
        {
            mKeywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            mKeywords.Remove(keyword);
        }

        public void SetInt(string name, int value)
        {
            mProps.Set(Shader.PropertyToID(name), (float)value);
        }

        public void SetFloat(string name, float value)
        {
            mProps.Set(Shader.PropertyToID(name), value);
        }

        public float GetFloat(int nameID)
        {
            return mProps.Get(nameID, 0f);
        }

        public void SetColor(string name, Color value)
        {
            mProps.Set(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            mProps.Set(nameID, value);
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            return mProps.Get(nameID, Color.white);
        }

        public void SetVector(string name, Vector4 value)
        {
            mProps.Set(Shader.PropertyToID(name), value);
        }

        public void SetMatrix(string name, Matrix4x4 value)
        {
            mProps.Set(Shader.PropertyToID(name), value);
        }

        public Matrix4x4 GetMatrix(string name)
        {
            return mProps.Get(Shader.PropertyToID(name), Matrix4x4.identity);
        }

        public Texture GetTexture(int nameID)
        {
            return mProps.Get<Texture>(nameID, null);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            mProps.Set(Shader.PropertyToID(name + "_ST.offset"), value);
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            mProps.Set(Shader.PropertyToID(name + "_ST.scale"), value);
        }

        public Vector2 GetTextureScale(string name)
        {
            return mProps.Get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one);
        }

        public bool SetPass(int pass)
        {
            // Nothing is activated and the result is always true. In Unity this readies the given
            // pass of the shader for the next immediate draw call.
            return true;
        }
    }

    /// <summary>Per-renderer property overrides.</summary>
    public sealed class MaterialPropertyBlock
    {
        readonly PropertyValues mProps = new PropertyValues();

        public void Clear()
        {
            mProps.mValues.Clear();
        }

        public void SetColor(int nameID, Color value)
        {
            mProps.Set(nameID, value);
        }

        public void SetColor(string name, Color value)
        {
            mProps.Set(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            mProps.Set(nameID, value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            mProps.Set(nameID, value);
        }

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other.mProps.mValues.Clear();
            foreach (KeyValuePair<int, object> pair in mProps.mValues)
            {
                other.mProps.Set(pair.Key, pair.Value);
            }
        }
    }

    /// <summary>Draws nothing; holds its materials and a property block.</summary>
    public class Renderer : Component
    {
        internal Material[] mShared = new Material[0];
        [NonSerialized] bool mInstanced;
        [NonSerialized] MaterialPropertyBlock mBlock;

        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public int lightmapIndex { get; set; } = -1;

        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        public Material sharedMaterial
        {
            get { return mShared.Length > 0 ? mShared[0] : null; }
            set { mShared = new Material[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mShared.Clone(); }
            set { mShared = (Material[])value.Clone(); }
        }

        /// <summary>The renderer's own copy of its first material (copied on first use, as Unity does).</summary>
        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                mInstanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                mInstanced = true;
            }
        }

        void Instance()
        {
            if (mInstanced)
            {
                return;
            }
            mInstanced = true;
            for (int i = 0; i < mShared.Length; i++)
            {
                if (mShared[i] != null)
                {
                    Material m = new Material(mShared[i]);
                    m.name = mShared[i].name + " (Instance)";
                    mShared[i] = m;
                }
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (mBlock == null)
            {
                mBlock = new MaterialPropertyBlock();
            }
            // A null block throws here when CopyTo is called on it. Unity accepts null and treats
            // it as removing the renderer's property overrides.
            properties.CopyTo(mBlock);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    /// <summary>A line through points; keeps the points.</summary>
    public sealed class LineRenderer : Renderer
    {
        Vector3[] mPositions = new Vector3[2];

        public int positionCount
        {
            get { return mPositions.Length; }
            set { Array.Resize(ref mPositions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            mPositions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return mPositions[index];
        }
    }

    /// <summary>A trail; no points are laid down without rendering.</summary>
    public sealed class TrailRenderer : Renderer
    {
        readonly List<Vector3> mPositions = new List<Vector3>();

        public int positionCount
        {
            get { return mPositions.Count; }
        }

        public Vector3 GetPosition(int index)
        {
            return mPositions[index];
        }

        public void Clear()
        {
            mPositions.Clear();
        }
    }

    /// <summary>Vertices and triangles.</summary>
    public sealed class Mesh : Object
    {
        Vector3[] mVertices = new Vector3[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])mVertices.Clone(); }
            set { mVertices = (Vector3[])value.Clone(); }
        }

        public int vertexCount
        {
            get { return mVertices.Length; }
        }

        /// <summary>
        /// Unlike vertices, the triangles and uv arrays are stored and handed back as the same
        /// array, so later edits to it show in the mesh. Unity copies these arrays on both get and
        /// set, and it checks triangle indices against the vertex count; neither happens here.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public void Clear()
        {
            mVertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
        }

        public void MarkDynamic()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>A light; lights nothing.</summary>
    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public LightType type { get; set; } = LightType.Point;
        public int cullingMask { get; set; } = -1;
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];

        public static LightmapsMode lightmapsMode { get; set; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
        public static Cubemap customReflection { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static int reflectionBounces { get; set; } = 1;
        public static Material skybox { get; set; }
    }

    /// <summary>A camera: renders nothing, but projects points with its transform and field of view.</summary>
    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.gameObject.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public static Camera current
        {
            // Always null in this stub. In Unity it is the camera being rendered while a rendering
            // callback runs, and null only outside rendering.
            get { return null; }
        }

        public float fieldOfView { get; set; } = 60f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public RenderTexture targetTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public OpaqueSortMode opaqueSortMode { get; set; }
        /// <summary>
        /// A fixed identity unless code sets it. Unity derives the default from the field of view,
        /// aspect and clip planes. The projection methods below do not read this value at all.
        /// </summary>
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;

        static float Aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        Matrix4x4? mWorldToCamera;

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f)); }
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (mWorldToCamera.HasValue)
                {
                    return mWorldToCamera.Value;
                }
                Quaternion inv = Quaternion.Inverse(transform.rotation);
                Vector3 p = inv * -transform.position;
                Matrix4x4 m = Matrix4x4.TRS(p, inv, Vector3.one);
                m.m20 = -m.m20;
                m.m21 = -m.m21;
                m.m22 = -m.m22;
                m.m23 = -m.m23;
                return m;
            }
            set { mWorldToCamera = value; }
        }

        /// <summary>Screen point (pixels, z = depth in front of the camera) of a world point.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        /// <summary>Viewport point (0..1 across the view, z = depth in front of the camera) of a world point.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            // The screen's aspect is used, and projectionMatrix, targetTexture and the camera's
            // viewport rect are ignored. Unity projects through the camera's own projection and
            // pixel rect, so results differ for cameras that render to a texture or to part of the
            // screen.
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = local.z == 0f ? 1e-5f : local.z;
            return new Vector3(0.5f + local.x / (z * tan * Aspect) * 0.5f, 0.5f + local.y / (z * tan) * 0.5f, local.z);
        }

        /// <summary>World point of a screen point at depth z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float vx = position.x / Screen.width - 0.5f;
            float vy = position.y / Screen.height - 0.5f;
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3(vx * 2f * position.z * tan * Aspect, vy * 2f * position.z * tan, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>
        /// The buffer is neither stored nor run. Unity runs an added buffer at that camera event
        /// every time the camera renders, until it is removed.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
        }

        public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
        {
        }

        /// <summary>
        /// Nothing is rendered. In Unity this renders the camera at once with the replacement
        /// shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag)
        {
        }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            depth = other.depth;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            depthTextureMode = other.depthTextureMode;
            useOcclusionCulling = other.useOcclusionCulling;
            targetTexture = other.targetTexture;
            renderingPath = other.renderingPath;
            // Only the fields listed here and the transform are copied; opaqueSortMode and
            // projectionMatrix are left as they were. Unity's CopyFrom copies all of the camera's
            // settings and also the other camera's layer.
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }
    }

    /// <summary>Immediate drawing: does nothing without a GPU.</summary>
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }

        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
        {
        }
    }

    /// <summary>Low-level drawing state: does nothing without a GPU.</summary>
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        public static void LoadIdentity()
        {
        }

        public static void LoadProjectionMatrix(Matrix4x4 mat)
        {
        }

        public static void MultMatrix(Matrix4x4 m)
        {
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
    }

    /// <summary>Immediate-mode GUI (debug overlays): draws nothing.</summary>
    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10
    }

    public enum BuiltinRenderTextureType
    {
        None = 0,
        CurrentActive = 1,
        CameraTarget = 2
    }

    public enum CameraEvent
    {
        BeforeDepthTexture = 0,
        AfterDepthTexture = 1,
        AfterEverything = 20
    }

    public enum DefaultReflectionMode
    {
        Skybox = 0,
        Custom = 1
    }

    public enum OpaqueSortMode
    {
        Default = 0,
        FrontToBack = 1,
        NoDistanceSort = 2
    }

    /// <summary>Names a render target.</summary>
    public struct RenderTargetIdentifier
    {
        readonly BuiltinRenderTextureType mType;
        readonly Texture mTexture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            mType = type;
            mTexture = null;
        }

        public RenderTargetIdentifier(Texture tex)
        {
            mType = BuiltinRenderTextureType.None;
            mTexture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            return new RenderTargetIdentifier(type);
        }

        public static implicit operator RenderTargetIdentifier(Texture tex)
        {
            return new RenderTargetIdentifier(tex);
        }
    }

    /// <summary>Ambient light probe coefficients.</summary>
    public struct SphericalHarmonicsL2
    {
    }

    /// <summary>A list of rendering commands: recorded, never run.</summary>
    public class CommandBuffer
    {
        public void Clear()
        {
        }

        public void Blit(Texture source, RenderTargetIdentifier dest)
        {
        }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
        }
    }
}

namespace UnityEngine
{
    public partial struct LayerMask
    {
        static readonly string[] sBuiltinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>The index of a named layer: Unity's built-in layers; -1 for any other name.</summary>
        public static int NameToLayer(string layerName)
        {
            return layerName == null ? -1 : Array.IndexOf(sBuiltinLayers, layerName);
        }
    }

    /// <summary>
    /// The component that hears the scene's sounds (on the camera); nothing is heard here.
    /// </summary>
    public sealed class AudioListener : Behaviour
    {
    }
}
