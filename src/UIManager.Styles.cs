using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;

/// <summary>
/// The UI's shared look, set in the manager's prefab: button and text colours, the materials that
/// grey out locked things, the resource icons and the fonts data-driven dialogs name.
/// </summary>
public partial class UIManager
{
    private const string ResourceIconPrefix = "Icon_";

    public Color GreenButton;
    public Color OrangeButton;
    public Color RedButton;
    public Color BlueButton;
    public Color DisabledButton;
    public Color DisabledText;
    public Color Blue;
    public Color Yellow;

    /// <summary>Greys out an image or text.</summary>
    public Material UiGrayscaleMaterial;

    /// <summary>Greys out an image inside a 2D rect mask.</summary>
    public Material UiGrayscaleMaterial2DRect;

    /// <summary>The material of a card's images when not greyed out.</summary>
    public Material UiCardMaterial;

    /// <summary>
    /// The icon of the resource ("Icon_" and its name in the UI sprites), or null when the
    /// art can't be had.
    /// </summary>
    public static Sprite GetSpriteForResource(RTSResource resource)
    {
        return Resources.Load<Sprite>(SpriteFolder + ResourceIconPrefix + resource.ToString());
    }

    /// <summary>
    /// The font of that name among the fonts the manager's prefab holds, or null.
    /// </summary>
    public static TMP_FontAsset GetUIFontByName(string name)
    {
        HackFontContainer fonts = Instance != null ? Instance.GetComponentInChildren<HackFontContainer>() : null;
        return fonts != null ? fonts.GetHackFontByName(name) : null;
    }
}
