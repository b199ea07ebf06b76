/*
 * After a delay, swaps a renderer's materials for a dissolve material, feeds that material's
 * properties through a MaterialPropertyBlock, and removes this object after lifespan seconds.
 * Start finds the renderer and starts the Delay coroutine, which calls ChangeMats. From then on
 * Update reapplies the block every frame, so changes to the public color, texture and float fields
 * appear on the next frame.
 */
using System.Collections;
using UnityEngine;

public class FX_Unit_Death : MonoBehaviour
{
    public float lifespan;
    public float delay;

    public Material material;
    public Color color;
    public Texture rgb;
    public Texture bump;
    public Texture detail;
    public Texture noise;
    public float dissolve;
    public float edge;
    public Color edgeColor;
    public Color edgeEmission;
    public float tiling;

    Transform fx;
    Renderer fxRender;
    MaterialPropertyBlock matBlock;
    bool changeMats;

    /// <summary>
    /// Shader property IDs are looked up lazily on first use and shared by all instances; -1 means
    /// not yet fetched.
    /// </summary>
    private static int _colorId = -1;
    private static int _mainTexId = -1;
    private static int _bumpMapId = -1;
    private static int _detailAlbedoMapId = -1;
    private static int _noiseTexId = -1;
    private static int _dissolveId = -1;
    private static int _edgeId = -1;
    private static int _edgeColorId = -1;
    private static int _edgeEmissionId = -1;
    private static int _tilingId = -1;

    static int colorId { get { if (_colorId == -1) { _colorId = Shader.PropertyToID("_Color"); } return _colorId; } }
    static int mainTexId { get { if (_mainTexId == -1) { _mainTexId = Shader.PropertyToID("_MainTex"); } return _mainTexId; } }
    static int bumpMapId { get { if (_bumpMapId == -1) { _bumpMapId = Shader.PropertyToID("_BumpMap"); } return _bumpMapId; } }
    static int detailAlbedoMapId { get { if (_detailAlbedoMapId == -1) { _detailAlbedoMapId = Shader.PropertyToID("_DetailAlbedoMap"); } return _detailAlbedoMapId; } }
    static int noiseTexId { get { if (_noiseTexId == -1) { _noiseTexId = Shader.PropertyToID("_NoiseTex"); } return _noiseTexId; } }
    static int dissolveId { get { if (_dissolveId == -1) { _dissolveId = Shader.PropertyToID("_Dissolve"); } return _dissolveId; } }
    static int edgeId { get { if (_edgeId == -1) { _edgeId = Shader.PropertyToID("_Edge"); } return _edgeId; } }
    static int edgeColorId { get { if (_edgeColorId == -1) { _edgeColorId = Shader.PropertyToID("_EdgeColor"); } return _edgeColorId; } }
    static int edgeEmissionId { get { if (_edgeEmissionId == -1) { _edgeEmissionId = Shader.PropertyToID("_EdgeEmission"); } return _edgeEmissionId; } }
    static int tilingId { get { if (_tilingId == -1) { _tilingId = Shader.PropertyToID("_Tiling"); } return _tilingId; } }

    void Start()
    {
        // Requires at least three ancestors; the search below covers the third ancestor and all
        // its descendants, including this object.
        fx = transform.parent.parent.parent;
        fxRender = fx.GetComponentInChildren<Renderer>();
        matBlock = new MaterialPropertyBlock();
        changeMats = false;
        StartCoroutine(Delay());
    }

    void Update()
    {
        if (changeMats) { UpdateMat(); }
        // Requests destruction of this object lifespan seconds later.
        Destroy(gameObject, lifespan);
    }

    IEnumerator Delay()
    {
        yield return new WaitForSeconds(delay);
        ChangeMats();
    }

    void ChangeMats()
    {
        // One slot per existing material, each filled with the same material, so the mesh keeps
        // its submesh count.
        var mats = new Material[fxRender.materials.Length];
        for (int i = 0; i < fxRender.materials.Length; i++)
        {
            mats[i] = material;
        }
        fxRender.materials = mats;
        changeMats = true;
        UpdateMat();
    }

    void UpdateMat()
    {
        // Clearing first limits the block to the ten properties set below.
        matBlock.Clear();
        matBlock.SetColor(colorId, color);
        matBlock.SetTexture(mainTexId, rgb);
        matBlock.SetTexture(bumpMapId, bump);
        matBlock.SetTexture(detailAlbedoMapId, detail);
        matBlock.SetTexture(noiseTexId, noise);
        matBlock.SetFloat(dissolveId, dissolve);
        matBlock.SetFloat(edgeId, edge);
        matBlock.SetColor(edgeColorId, edgeColor);
        matBlock.SetColor(edgeEmissionId, edgeEmission);
        matBlock.SetFloat(tilingId, tiling);
        fxRender.SetPropertyBlock(matBlock);
    }
}
