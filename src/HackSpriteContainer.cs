using UnityEngine;

/// <summary>
/// Finds sprites by exact name in the packed set first, then in the unpacked set. If both hold a
/// name, the packed sprite wins.
/// </summary>
public class HackSpriteContainer : MonoBehaviour
{
    public string SourceAssetPath;

    public Sprite[] HackSprites;
    public Sprite[] HackSpritesUnpacked;

    /// <summary>
    /// Return the first item matching the name parameter from either of the packed or unpacked lists. case sensitive.
    /// </summary>
    public Sprite GetHackSpriteByName(string name, bool logWhenUnpacked = false)
    {
        // A null or empty name returns null without searching.
        if(string.IsNullOrEmpty(name))
        {
            return null;
        }

        Sprite result = GetHackSpriteByNameInSet(name, HackSprites);
        if (result != null)
        {
            return result;
        }
        // Not in the packed set, see if it's only available uncompressed
        result = GetHackSpriteByNameInSet(name, HackSpritesUnpacked);
        // A hit from the unpacked set is logged only when the caller asks for it.
        if (result != null && logWhenUnpacked)
        {
            UnityEngine.Debug.LogWarningFormat(result, "Caller expects the following sprite to be packed {0}", name);
        }

        return result;
    }

    private Sprite GetHackSpriteByNameInSet(string name, Sprite[] spriteSet)
    {
        // A missing or empty set counts as a miss, not an error.
        if (spriteSet == null || spriteSet.Length == 0)
        {
            return null;
        }

        for (int i = 0; i < spriteSet.Length; i++)
        {
            if (spriteSet[i] == null)
            {
                BFDebug.Assert("Null sprite in HackSprites container. Index: {0}", i);
                continue;
            }

            if (spriteSet[i].name == name)
            {
                return spriteSet[i];
            }
        }

        return null;
    }
}
