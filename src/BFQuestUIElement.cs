/*
 * Deactivates its GameObject on enable when the quest manager lists its object name as hidden;
 * HideIfNeeded can also be called directly.
 */
using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

[System.Serializable]
public class BFQuestUIElement : MonoBehaviour
{
	public BFQuestUIElement()
	{
	}
	
	public void HideIfNeeded()
	{
        if (Anvil.BuilderSim != null && Anvil.BuilderSim.QuestManager != null && Anvil.BuilderSim.QuestManager.IsButtonHidden(this.name))
        {
            this.gameObject.SetActive(false);   
        }
	}

    private void OnEnable()
    {
        HideIfNeeded();
    }
}
