/*
 * Holds an inspector-filled array of TextMeshPro fonts and returns the first one whose name
 * matches exactly, or null if none does.
 */
using TMPro;

using UnityEngine;

public class HackFontContainer : MonoBehaviour
{
    public TMP_FontAsset[] HackFonts;

    /// <summary>
    /// Return the first item matching the name parameter. case sensitive.
    /// </summary>
    public TMP_FontAsset GetHackFontByName(string name)
    {
        for (int i = 0; i < HackFonts.Length; i++)
        {
            // Null slots raise an assert and are skipped, so the search still covers the remaining
            // fonts.
            if(HackFonts[i] == null)
            {
                BFDebug.Assert("Null font in HackFonts container. Index: {0}", i);
                continue;
            }

            if (HackFonts[i].name == name)
            {
                    return HackFonts[i];
            }
        }

        return null;
    }
}
