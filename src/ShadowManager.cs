/*
 * Collects registered ShadowInstances into one SpriteBatch for each layer and material pair.
 * Registering copies the mesh into a sprite slot, and unregistering frees the slot, destroying
 * empty batches and layers. Each LateUpdate reads every instance's visibility and world transform,
 * rewrites its sprite's vertices from the stored local copy, and draws every batch on its layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShadowManager : MonoBehaviour 
{
    static ShadowManager _instance;
    
    /// <summary>
    /// Layer, then material, then the entries using that material. Its keys always match _batches,
    /// because both are added and removed together.
    /// </summary>
    Dictionary<int, Dictionary<Material, List<ShadowSpriteEntry>>> _shadows =
        new Dictionary<int, Dictionary<Material, List<ShadowSpriteEntry>>>();
        
    Dictionary<int, Dictionary<Material, SpriteBatch>> _batches =
        new Dictionary<int, Dictionary<Material, SpriteBatch>>();
    
    /// <summary>
    /// Created on first access as a new GameObject. It is not looked up in the scene.
    /// </summary>
    public static ShadowManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("Shadow Manager");
                _instance = go.AddComponent<ShadowManager>();
            }
            
            return _instance;
        }
    }
    
    public static void RegisterShadow(ShadowInstance shadow)
    {
        // Removing any earlier registration first means registering the same instance twice leaves
        // only one sprite.
        UnregisterShadow(shadow);
        // A shadow without a material or mesh is only unregistered.
        if (shadow == null || shadow.material == null || shadow.mesh == null) { return; }
        
        if (!Instance._batches.ContainsKey(shadow.layer))
        {
            Instance._batches[shadow.layer] = new Dictionary<Material, SpriteBatch>();
            Instance._shadows[shadow.layer] = new Dictionary<Material, List<ShadowSpriteEntry>>();
        }
        
        Dictionary<Material, SpriteBatch> batches = Instance._batches[shadow.layer];
        Dictionary<Material, List<ShadowSpriteEntry>> shadows = Instance._shadows[shadow.layer];

        if (!batches.ContainsKey(shadow.material))
        {
            SpriteBatch batch = new SpriteBatch(shadow.material);
            batch.MarkDynamic();
            batches[shadow.material] = batch;
            shadows[shadow.material] = new List<ShadowSpriteEntry>();
        }

        // The vertex and triangle counts are taken from the mesh as it is at registration. Later
        // changes to the mesh are not picked up.
        SpriteBatchEntry sprite = batches[shadow.material]
                                  .AllocateSprite(shadow.mesh.vertexCount,
                                                  shadow.mesh.triangles.Length / 3);
        
        sprite.SetPositions(shadow.mesh.vertices);
        sprite.SetUVs(shadow.mesh.uv);
        sprite.SetTriangles(shadow.mesh.triangles);
        sprite.Show();
        
        ShadowSpriteEntry entry = new ShadowSpriteEntry {
            shadow = shadow,
            sprite = sprite,
            positions = shadow.mesh.vertices
        };
        
        shadows[shadow.material].Add(entry);
    }
    
    public static void UnregisterShadow(ShadowInstance shadow)
    {
        // Checking the field instead of Instance keeps a shutdown from creating a new manager.
        if (_instance != null)
        {
            foreach (var pair in Instance._shadows)
            {
                int layer = pair.Key;
                foreach (var matAndList in pair.Value)
                {
                    Material mat = matAndList.Key;
                    List<ShadowSpriteEntry> shadowsWithMat = matAndList.Value;
                    foreach (ShadowSpriteEntry entry in shadowsWithMat)
                    {
                        if (entry.shadow == shadow)
                        {
                            // Matching is by reference, and only the first match is removed.
                            SpriteBatch batch = Instance._batches[layer][mat];
                            batch.ReleaseSprite(entry.sprite);
                            shadowsWithMat.Remove(entry);
                            if (shadowsWithMat.Count == 0)
                            {
                                batch.Destroy();
                                Instance._batches[layer].Remove(mat);
                                Instance._shadows[layer].Remove(mat);
                                if (Instance._shadows[layer].Count == 0)
                                {
                                    Instance._shadows.Remove(layer);
                                    Instance._batches.Remove(layer);
                                }
                            }
                            // Returning right after the removal is required, because the list and
                            // dictionaries being enumerated have just been changed.
                            return;
                        }
                    }
                }
            }
        }
    }
    
    void LateUpdate()
    {
        var batchEnumerator = _batches.GetEnumerator();
        while (batchEnumerator.MoveNext())
        {
            var pair = batchEnumerator.Current;
            int layer = pair.Key;
            Dictionary<Material, SpriteBatch> batches = pair.Value;
            
            var matEnumerator = batches.GetEnumerator();
            while (matEnumerator.MoveNext())
            {
                var matAndBatch = matEnumerator.Current;
                Material mat = matAndBatch.Key;
                SpriteBatch batch = matAndBatch.Value;
                // Present whenever the batch exists, since both dictionaries are kept in step.
                List<ShadowSpriteEntry> shadows = _shadows[layer][mat];
                
                for (int i=0, len=shadows.Count; i<len; ++i)
                {
                    var entry = shadows[i];
                    // Hidden sprites keep their old vertex positions. Only their triangles
                    // collapse to the batch's reserved vertex.
                    entry.sprite.SetVisibility(entry.shadow.visible);
                    if (entry.shadow.visible == true)
                    {
                        Matrix4x4 tr =  Matrix4x4.TRS(entry.shadow.position,
                                                      entry.shadow.rotation,
                                                      entry.shadow.scale);
                        
                        // Example: a unit-scale shadow at (0,0.1,0) with identity rotation moves
                        // local vertex (1,0,0) to (1,0.1,0).
                        for (int j=0, jlen=entry.sprite.numVertices; j<jlen; ++j)
                        {
                            entry.sprite.SetPosition(j, tr.MultiplyPoint3x4(entry.positions[j]));
                        }
                    }
                }
                // Each batch is drawn after all of its sprites are updated, using the layer it is
                // keyed under.
                batch.Render(layer);
            }
        }
    }
    
    sealed class ShadowSpriteEntry
    {
        public SpriteBatchEntry sprite;
        public ShadowInstance shadow;
        public Vector3[] positions;
    }
}
