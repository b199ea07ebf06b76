/*
 * Packs many small meshes into one shared mesh. SpriteBatch owns the vertex, UV and triangle
 * arrays and hands out SpriteBatchEntry slots that write into them at fixed offsets. Vertex 0 is
 * reserved far away, so a hidden sprite's triangles all become index 0 and draw nothing. Released
 * slots are kept for reuse by later sprites of equal or smaller size. Render pushes the arrays
 * into the mesh and draws it with a copied material.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpriteBatchEntry
{
    public bool visible { get; protected set; }

    /// <summary>
    /// Offsets into the shared arrays. Triangle values are stored in batch terms by adding
    /// batchPositionsOffset to the sprite's local indices.
    /// </summary>
    public int batchPositionsOffset;
    public int batchTrianglesOffset;

    public int numVertices, numIndices;
    /// <summary>
    /// The capacity of the slot when it was first allocated. Reuse may set the num fields lower,
    /// never higher.
    /// </summary>
    public int maxVertices, maxIndices;

    public Vector3[] batchPositions;
    public Vector2[] batchUVs;
    public int[] batchTriangles;

    public int[] triangles;

    /// <summary>
    /// Copies exactly numVertices entries, so the source must have at least that many.
    /// </summary>
    public void SetPositions(Vector3[] positions)
    {
        Array.Copy(
            positions, 0,
            batchPositions, batchPositionsOffset,
            numVertices);
    }

    public void SetPosition(int index, Vector3 pos)
    {
        batchPositions[batchPositionsOffset + index] = pos;
    }

    public void SetUVs(Vector2[] uvs)
    {
        Array.Copy(
            uvs, 0,
            batchUVs, batchPositionsOffset,
            numVertices);
    }

    public void SetUV(int index, Vector2 uv)
    {
        batchUVs[batchPositionsOffset + index] = uv;
    }

    public void SetTriangles(int[] triangles)
    {
        Array.Copy(
            triangles, 0,
            this.triangles, 0,
            numIndices);
    }

    public void SetTriangleIndex(int index, int val)
    {
        triangles[index] = val;
        // Writes the local index and its batch-offset form, and marks the sprite visible without
        // rewriting the other indices.
        batchTriangles[batchTrianglesOffset + index] = batchPositionsOffset + val;
        visible = true;
    }

    public void Hide()
    {
        if (visible)
        {
            visible = false;
            for (int t = 0; t < numIndices; t++)
            {
                // Setting every index to 0 collapses the triangles onto the reserved far vertex,
                // so they render as nothing.
                batchTriangles[batchTrianglesOffset + t] = 0;
            }
        }
    }

    public void Show()
    {
        if (!visible)
        {
            visible = true;
            for (int t = 0; t < numIndices; t++)
            {
                // Example: a sprite at vertex offset 5 with local triangle 0,1,2 writes 5,6,7 into
                // the batch.
                batchTriangles[batchTrianglesOffset + t] = batchPositionsOffset + triangles[t];
            }
        }
    }

    public void SetVisibility(bool visible)
    {
        if (visible)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }
}

public class SpriteBatch
{
    Mesh _mesh;
    Material _material;

    Vector3[] _positions;
    Vector2[] _uvs;
    int[] _triangles;

    int _numVertices;
    int _maxVertices;
    int _numTriangles;
    int _maxTriangles;

    public SpriteBatch(Material material)
        : this(material, 0, 0)
    {
    }

    List<SpriteBatchEntry> _sprites = new List<SpriteBatchEntry>();
    List<SpriteBatchEntry> _freeSprites = new List<SpriteBatchEntry>();

    public SpriteBatch(Material material, int maxVertices, int maxTriangles)
    {
        // The extra vertex is the reserved slot 0, which every sprite skips because allocation
        // starts at offset 1.
        Resize(maxVertices + 1, maxTriangles);

        _mesh = new Mesh();
        _mesh.name = "SpriteBatch: " + material.name;

        // The material is copied, so the batch owns its own instance and Destroy can free it.
        _material = UnityEngine.Object.Instantiate(material);

        _numVertices = 1;

        // A position far out of view, used by the zeroed triangles of hidden sprites.
        _positions[0] = Vector3.one * 999999.0f;
    }

    public void Destroy()
    {
        UnityEngine.Object.DestroyImmediate(_mesh);
        UnityEngine.Object.Destroy(_material);

        _mesh = null;
        _material = null;
        _positions = null;
        _uvs = null;
        _triangles = null;

        _sprites.Clear();
    }

    public void MarkDynamic()
    {
        _mesh.MarkDynamic();
    }

    public void Resize(int maxVertices, int maxTriangles)
    {
        // Arrays only ever grow. Active sprites are pointed at the new arrays, and free sprites
        // get them again when they are reused.
        if (_maxVertices < maxVertices)
        {
            Array.Resize(ref _positions, maxVertices);
            Array.Resize(ref _uvs, maxVertices);
            _maxVertices = maxVertices;
            for (int i = 0; i < _sprites.Count; i++)
            {
                _sprites[i].batchPositions = _positions;
                _sprites[i].batchUVs = _uvs;
            }
        }

        if (_maxTriangles < maxTriangles)
        {
            Array.Resize(ref _triangles, maxTriangles * 3);
            _maxTriangles = maxTriangles;
            for (int i = 0; i < _sprites.Count; i++)
            {
                _sprites[i].batchTriangles = _triangles;
            }
        }
    }

    public SpriteBatchEntry AllocateSprite(int numVertices, int numTriangles)
    {
        // First fit: the first free slot large enough is reused at its old offsets, even when it
        // is larger than needed.
        for (int f = 0; f < _freeSprites.Count; f++)
        {
            SpriteBatchEntry s = _freeSprites[f];
            if (s.maxVertices >= numVertices && s.maxIndices >= (numTriangles * 3))
            {
                // move it to active list
                _freeSprites.RemoveAt(f);
                _sprites.Add(s);

                // update specified size
                s.numIndices = numTriangles * 3;
                s.numVertices = numVertices;

                // set up backing storage info
                s.batchPositions = _positions;
                s.batchTriangles = _triangles;
                s.batchUVs = _uvs;

                return s;
            }
        }

        // Example: in a new batch with _numVertices 1, asking for 4 vertices and 2 triangles
        // resizes to 5 and 2, puts the sprite at vertex offset 1 and triangle offset 0, and leaves
        // the counts at 5 and 2.
        Resize(_numVertices + numVertices, _numTriangles + numTriangles);

        SpriteBatchEntry newSprite = new SpriteBatchEntry();

        newSprite.batchPositionsOffset = _numVertices;
        newSprite.batchTrianglesOffset = _numTriangles * 3;

        newSprite.batchPositions = _positions;
        newSprite.batchUVs = _uvs;
        newSprite.batchTriangles = _triangles;

        newSprite.numVertices = numVertices;
        newSprite.numIndices = numTriangles * 3;
        newSprite.maxVertices = numVertices;
        newSprite.maxIndices = numTriangles * 3;

        newSprite.triangles = new int[numTriangles * 3];

        _numVertices += numVertices;
        _numTriangles += numTriangles;

        _sprites.Add(newSprite);

        return newSprite;
    }

    public void ReleaseSprite(SpriteBatchEntry sprite)
    {
        // A released or foreign sprite does not point at this batch's current arrays, so releasing
        // it twice has no effect.
        if (sprite.batchPositions == _positions)
        {
            sprite.Hide();

            sprite.batchPositions = null;
            sprite.batchTriangles = null;
            sprite.batchUVs = null;

            _sprites.Remove(sprite);
            _freeSprites.Add(sprite);
        }
    }

    public void Render(int layer = 0)
    {
        // Clearing first keeps the old triangles from referring to vertices while the new arrays
        // are assigned.
        _mesh.Clear();
        _mesh.vertices = _positions;
        _mesh.uv = _uvs;
        _mesh.triangles = _triangles;

        Graphics.DrawMesh(_mesh, Matrix4x4.identity, _material, layer);
    }
}
