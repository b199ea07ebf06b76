/*
 * Animates a sprite sheet by stepping the shared material's main texture offset through a
 * columns-by-rows grid at framesPerSecond, so every renderer sharing that material animates
 * together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class AnimateTiledTexture : MonoBehaviour
{
    public int columns = 2;
    public int rows = 2;
    public float framesPerSecond = 10f;

    private int index;

    // Use this for initialization
    void Start ()
    {
        StartCoroutine(updateTiling());
        
        // set tile size
        Vector2 size = new Vector2 (1f/columns, 1f/rows);
        GetComponent<Renderer>().sharedMaterial.SetTextureScale ("_MainTex", size);
    }

    IEnumerator updateTiling()
    {
        while(true)
        {
            ++index;
            if (index >= rows * columns)
                index = 0;

            // build offset
            Vector2 offset = new Vector2 ((float)index / columns - index / columns, (float)(index / columns) / rows);
            GetComponent<Renderer>().sharedMaterial.SetTextureOffset ("_MainTex", offset);
            
            yield return new WaitForSeconds(1f / framesPerSecond);
        }
    }
}
