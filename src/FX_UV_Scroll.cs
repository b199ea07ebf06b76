using UnityEngine;

/// <summary>
/// Steps through a tilesX by tilesY sprite sheet at fps frames per second by moving the texture
/// offset.
/// </summary>
public class FX_UV_Scroll : MonoBehaviour
{
    public int tilesX = 1;
    public int tilesY = 1;
    public float fps = 10;
    public bool loop = true;
    public bool setTextureScale;
    public bool reverse;

    Material materialCopy;
    Renderer render;
    // Variable for shader property 
    string textureID = "_MainTex";

    /// <summary>
    /// Disabling stops the coroutine, so re-enabling restarts it; the first enable builds the
    /// material copy.
    /// </summary>
    void OnEnable()
    {
        if (render == null)
        {
            Initialize();
        }
        else if (render != null)
        {
            StartCoroutine(UpdateTiling());
        }
    }

    /// <summary>
    /// Works on a copy of the shared material so other renderers using it do not animate in step.
    /// </summary>
    void Initialize()
    {
        // Grab the Renderer component
        var rend = GetComponent<Renderer>();
        if (rend == null) { return; }

        render = rend;

        // If sharedMaterial is null, bail
        if (render.sharedMaterial == null) { return; }

        // Fetch a copy of the renderer's shared material
        materialCopy = new Material(render.sharedMaterial);

        // Assign the copy as the renderer's shared material
        render.sharedMaterial = materialCopy;

        // Scale the material's texture so the texture doesn't repeat every frame
        if (setTextureScale)
        {
            // Use Vector2 representing texture tiling
            Vector2 textureScale = new Vector2(
                (1 / (float)tilesX),     // <-- shortcut for '1 / tilesX'
                (1 / (float)tilesY)      // <-- shortcut for '1 / tilesY'
            );
            // 4 by 2 tiles gives a scale of (0.25, 0.5), showing one frame at a time.
            render.sharedMaterial.SetTextureScale(textureID, textureScale);
        }

        StartCoroutine(UpdateTiling());
    }

    System.Collections.IEnumerator UpdateTiling()
    {
        float x = 0;
        float y = 0;
        Vector2 offset = Vector2.zero;

        // Ends when the renderer is destroyed, or after one pass when loop is off.
        while (render != null)
        {
            // Rows run from the top down because texture offsets count from the bottom; 4 by 2
            // visits y 0.5, then y 0.
            for (int i = tilesY - 1; i >= 0; i--)
            {
                y = (float)i / tilesY;

                for (int j = 0; j <= tilesX - 1; j++)
                {
                    // Columns run left to right; 4 columns give x 0, 0.25, 0.5 and 0.75.
                    x = (float)j / tilesX;

                    // Use the Vector2 we created
                    if (reverse)
                    {
                        // Negative offsets step through the sheet the other way.
                        offset.Set(-x, -y);
                    }
                    else
                    {
                        offset.Set(x, y);
                    }

                    // Apply the new textureOffset
                    render.sharedMaterial.SetTextureOffset(textureID, offset);
                    // Each frame holds 1/fps seconds of scaled time; fps 10 holds 0.1 seconds.
                    yield return new WaitForSeconds(1 / fps);
                }
            }

            // Without loop the sheet stays on its last frame.
            if (!loop) { yield break; }
        }
    }
}
