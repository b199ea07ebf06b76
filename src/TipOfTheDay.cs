/*
 * Picks a tip string and shows or hides it with its background at once. After the tutorial is
 * complete, the current battle map's tip is used if set, otherwise a random entry from the "tips"
 * property bag; before that, the quest manager supplies the tip.
 */
using UnityEngine;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Anvil;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class TipOfTheDay : MonoBehaviour
{
    public Image Background;
    public TextMeshProUGUI Text;

    public void Start()
    {
    }

    public void FadeIn()
    {
        //first try the map property

        string tipString = string.Empty;
        if (Anvil.BuilderSim.QuestManager.IsFTUEComplete)
        {
            RTSBattleSim battleSim = Anvil.BattleSim;
            if (battleSim != null && battleSim.Map != null && !string.IsNullOrEmpty(battleSim.Map.TipOfTheDay))
            {
                tipString = battleSim.Map.TipOfTheDay;
            }
            else
            {
                var tipPropertyBag = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("tips");
                List<EVVONEX.Core.Localization.LocalizedString> tips = tipPropertyBag.GetStringList("tips");
                // The integer overload of Random.Range excludes its upper bound, so with three
                // tips the index is 0, 1 or 2.
                var tipIndex = Random.Range(0, tips.Count);
                tipString = tips[tipIndex];
            }
            Text.SetText(tipString);
        } else
        {
            Text.SetText(Anvil.BuilderSim.QuestManager.TipOfTheDay);
        }
        
        // A zero duration sets full opacity immediately instead of fading over time.
        Text.CrossFadeAlpha(1.0f, 0.0f, false);
        Background.CrossFadeAlpha(1.0f, 0.0f, false);
    }

    public void FadeOut()
    {
        Text.CrossFadeAlpha(0.0f, 0.0f, false);
        Background.CrossFadeAlpha(0.0f, 0.0f, false);
    }
}
