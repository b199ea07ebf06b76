/*
 * Tints the listed renderers through a MaterialPropertyBlock each time the component is enabled,
 * using HomeTown when the active UX is an RTSBuildModeUX and EnemyTown otherwise, without changing
 * the materials themselves.
 */
using System.Collections.Generic;

using UnityEngine;

using EVVONEX.Anvil;
using EVVONEX.UX.RTS;

public class FX_Set_Color : MonoBehaviour
{
    public Color HomeTown;
    public Color EnemyTown;
    public List<Renderer> Renders;

    private MaterialPropertyBlock matBlock;
    private Color townColor;
    private static int _getColorId = -1;


    /// <summary>
    /// Looks up the _Color property ID on first use and caches it for all instances; -1 marks it as
    /// not yet fetched.
    /// </summary>
    static int colorId { get { if (_getColorId == -1) { _getColorId = Shader.PropertyToID("_Color"); } return _getColorId; } }

    void OnEnable()
    {
        if (Renders.Count < 1) { return; }

        matBlock = new MaterialPropertyBlock();

        RTSBuildModeUX bmUX = Anvil.ActiveUX as RTSBuildModeUX;

        if (bmUX != null)
        {
            townColor = HomeTown;
        }
        else
        {
            townColor = EnemyTown;
        }

        UpdateColor();
    }

    void UpdateColor()
    {
        matBlock.SetColor(colorId, townColor);

        for (int i = 0; i < Renders.Count; i++)
        {
            Renders[i].SetPropertyBlock(matBlock);
        }
    }

}
