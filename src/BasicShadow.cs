/*
 * Replaces an object's own rendering with a shadow that ShadowManager draws in a batch. When
 * enabled, it hides the Renderer, copies the mesh, material, layer and world transform into a
 * ShadowInstance, and registers it. Each LateUpdate casts a ray straight down and moves the shadow
 * just above whatever it hits, hiding it when nothing is hit. Disabling unregisters the instance
 * and puts the renderer's enabled flag back to what it was before registration.
 */
using UnityEngine;

public class BasicShadow : MonoBehaviour
{
    public float SurfaceOffset = 0.1f;
    public float RaycastMaxDistance = float.PositiveInfinity;
    /// <summary>
    /// Layers in this mask are left out of the downward ray, because LateUpdate passes its bitwise
    /// complement as the hit mask.
    /// </summary>
    public LayerMask IgnoreLayers;
    
    ShadowInstance _shadowInstance;
    bool _wasRendererEnabled;
    
    void OnEnable() { RegisterShadow(); }
    
    void Start() { Setup(); }

    void OnDisable() { UnregisterShadow(); }
    
    /// <summary>
    /// OnEnable runs before Start and creates the instance itself, so on a normal startup this
    /// finds it already set and does nothing.
    /// </summary>
    void Setup()
    {
        if (_shadowInstance == null)
        {
            _shadowInstance = new ShadowInstance();
            RegisterShadow();
        }
    }
     
    void RegisterShadow()
    {
        if (_shadowInstance == null)
        {
            _shadowInstance = new ShadowInstance();
        }
        
        Renderer renderer = GetComponent<Renderer>();
        // Without a Renderer or a shared mesh, nothing is registered and the renderer stays as it
        // was.
        if (renderer == null) { return; }
        
        _wasRendererEnabled = renderer.enabled;
        
        var meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null || meshFilter.sharedMesh == null) { return; }
        
        // The renderer is turned off only after both checks pass, so an object that cannot become
        // a shadow keeps drawing itself.
        renderer.enabled = false;
        
        _shadowInstance.position = transform.position;
        _shadowInstance.rotation = transform.rotation;
        _shadowInstance.scale    = transform.lossyScale;
        _shadowInstance.mesh     = meshFilter.sharedMesh;
        _shadowInstance.material = renderer.sharedMaterial;
        _shadowInstance.visible  = true;
        _shadowInstance.layer    = gameObject.layer;
        
        ShadowManager.RegisterShadow(_shadowInstance);
    }
    
    void UnregisterShadow()
    {
        if (_shadowInstance != null)
        {
            ShadowManager.UnregisterShadow(_shadowInstance);
            Renderer renderer = GetComponent<Renderer>();
            if (renderer != null) { renderer.enabled = _wasRendererEnabled; }
        }
    }
    
    void LateUpdate()
    {
        if (_shadowInstance != null)
        {
            Vector3 dn = Vector3.down;
            // Adding the negated down vector lifts the ray origin above the pivot by ten times
            // SurfaceOffset. With an offset of 0.1 the ray starts 1 unit up, so a surface slightly
            // above the pivot is still hit.
            Vector3 ray = transform.position - (dn * SurfaceOffset * 10.0f);
            
            RaycastHit hit;
            _shadowInstance.visible = Physics.Raycast(ray, dn, out hit, RaycastMaxDistance, ~IgnoreLayers);
            
            // The shadow is lifted SurfaceOffset above the hit point. With no hit, hit keeps its
            // default value, but visible is false, so ShadowManager neither moves nor shows the
            // sprite.
            _shadowInstance.position = hit.point - dn * SurfaceOffset;
            _shadowInstance.rotation = transform.rotation;
            // World rotation and scale are used here, so a parented object's shadow also follows
            // its parents' transforms.
            _shadowInstance.scale = transform.lossyScale;
        }
    }
}

/// <summary>
/// Holds the plain state a shadow shares by reference between its BasicShadow, which writes it
/// every frame, and ShadowManager, which reads it when it builds the batch.
/// </summary>
public sealed class ShadowInstance
{
    public bool visible;
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;
    public Mesh mesh;
    public Material material;
    public int layer;
}
