/*
 * On state entry, applies a tint and saturation override to the renderers under the animator's
 * object, or clears the overrides, and can clear them again on exit. OnStateEnter gathers either
 * mesh or skinned mesh renderers, then writes values through a MaterialPropertyBlock that is
 * shared by every renderer, so the shared materials themselves are not edited. The context-menu
 * methods fill the inspector fields with preset values.
 */
using UnityEngine;

public class ELSANIA_Color : StateMachineBehaviour
{
    public enum RendererType
    {
        mesh,
        skinnedMesh
    };
    public enum Actions
    {
        tint,
        clear
    };

    /// <summary>
    /// -1 marks a property ID that has not been looked up yet. colorId and saturationId fill these
    /// on first read and return the cached value afterwards.
    /// </summary>
    private static int _getColorId  = -1;
    private static int _getSaturationId = -1;

    public RendererType Type;
    public Actions Action;

    public Color Tint;
    public float Saturation;

    public bool RevertOnExit;

    private Renderer[] renderers;
    private MaterialPropertyBlock matBlock;

    private static int colorId
    {
        get
        {
            if (_getColorId == -1)
            {
                _getColorId = Shader.PropertyToID("_Color");
            }
            return _getColorId;
        }
    }

    private static int saturationId
    {
        get
        {
            if (_getSaturationId == -1)
            {
                _getSaturationId = Shader.PropertyToID("_Saturation");
            }
            return _getSaturationId;
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null)
        {
            return;
        }
        
        // A new block is made on each entry. OnStateExit and ClearMatblock reuse the block and the
        // renderer list built here, so exit depends on enter having run first.
        matBlock = new MaterialPropertyBlock();

        switch (Type)
        {
            case RendererType.mesh:
                renderers = animator.gameObject.GetComponentsInChildren<MeshRenderer>();
                break;
            case RendererType.skinnedMesh:
                renderers = animator.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                break;
        }

        switch(Action)
        {
            case Actions.tint:
                SetMatblock();
                break;
            case Actions.clear:
                ClearMatblock();
                break;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null
            || !RevertOnExit)
        {
            return;
        }

        ClearMatblock();
    }

    void SetMatblock()
    {
        // The same block carries across iterations. Once a property is set for one renderer, it
        // stays in the block for later renderers, whether or not their material has that property.
        for (int i = 0; i < renderers.Length; i++)
        {
            // Reading .sharedMaterial leaves the renderer's material shared.
            if (renderers[i].sharedMaterial.HasProperty(colorId))
            {
                matBlock.SetColor(colorId, Tint);
            }

            if (renderers[i].sharedMaterial.HasProperty(saturationId))
            {
                matBlock.SetFloat(saturationId, Saturation);
            }

            renderers[i].SetPropertyBlock(matBlock);
        }
    }

    void ClearMatblock()
    {
        // Applying an emptied block drops every override, so each renderer draws with its
        // material's own values.
        matBlock.Clear();

        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetPropertyBlock(matBlock);
        }
    }

    [ContextMenu("Clear")]
    void SetDefaultClear()
    {
        Type = RendererType.skinnedMesh;
        Action = Actions.clear;
    }

    [ContextMenu("Frozen")]
    void SetDefaultFrozen()
    {
        Type = RendererType.skinnedMesh;
        Action = Actions.tint;
        Tint = new Color(0.5372549f, 0.9215686f, 1f, 1f);
        Saturation = 1.35f;
        RevertOnExit = false;
    }

    [ContextMenu("Petrified")]
    void SetDefaultPetrified()
    {
        Type = RendererType.skinnedMesh;
        Action = Actions.tint;
        Tint = new Color(0.9191176f, 0.9191176f, 0.9191176f, 1f);
        Saturation = 0.18f;
    }

    [ContextMenu("Print Tint Value")]
    void PrintValues()
    {
        Debug.Log(string.Format("R: {0}, G: {1}, B: {2}, A: {3}", Tint.r, Tint.g, Tint.b, Tint.a));
    }
}
