/*
 * Animates a tiles_X by tiles_Y sprite sheet by stepping one material's texture offset through
 * each cell, wait seconds apart, in passes repeated on a fixed interval; Update stops running
 * passes once the particle system is no longer alive.
 */
using System.Collections;
using UnityEngine;

public class UVOffset : MonoBehaviour
{
    [SerializeField]
    private int index_X, index_Y;

    [SerializeField]
    private float size_X, size_Y;

    public int tiles_X = 1;
    public int tiles_Y = 1;

    [SerializeField]
    private int   materialIndex  = 0;
    [SerializeField]
    private string textureName       = "_MainTex";
    public float  wait            = 0.2f;

    private Vector2           uvOffset = Vector2.zero;
    private ParticleSystem     ps       = null;

    void Start()
    {
        // Cell size is the texture scale divided by tile count: scale 1 with 4 columns gives 0.25.
        size_X = GetComponent<Renderer>().materials[materialIndex].GetTextureScale(textureName)[0] / tiles_X;
        size_Y = GetComponent<Renderer>().materials[materialIndex].GetTextureScale(textureName)[1] / tiles_Y;
        ps     = GetComponent<ParticleSystem>();

        // One pass lasts tiles_X * tiles_Y * wait, e.g. 4 * 2 * 0.2 = 1.6 s, so passes start back
        // to back.
        float delayToBegin = tiles_X * tiles_Y * wait;
        InvokeRepeating("offsetUV", 0, delayToBegin); // repeat the offsetUV function every delayToBegin seconds with no delay
    }

    void Update()
    {
        if (!ps.IsAlive())
            StopAllCoroutines();
    }

    IEnumerator doOffset()
    {
        for (int j = 0; j < tiles_Y; j++)
        {
            for (int i = 0; i < tiles_X; i++)
            {
                // Row j, column i: with cell size 0.25, i = 2 gives an x offset of 0.5.
                uvOffset = new Vector2(i * size_X, j * size_Y);
                if (GetComponent<Renderer>().enabled)
                {
                    GetComponent<Renderer>().materials[materialIndex].SetTextureOffset(textureName, uvOffset);
                }
                yield return new WaitForSeconds(wait);
            }
        }
    }

    void offsetUV()
    {
        StartCoroutine("doOffset");
    }
}
