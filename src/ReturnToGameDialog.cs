/*
 * Summarizes a list of AttackRecord entries. Setup sets the town to the first record that is not
 * an avenge and totals trophy, gold and wood changes into cost rows. It then picks the singular or
 * plural attack-count text and deactivates one of two images. Last, it marks every record viewed
 * through builder commands. Both click handlers suppress focus on a top BuilderOverlay before
 * closing, and the battle-log handler then opens the social dialog on its log tab.
 */
using System;
using System.Collections.Generic;

using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Anvil;
using EVVONEX.UX.RTS;

using TMPro;
using UnityEngine;

public class ReturnToGameDialog : DialogBase
{
    public class SetupState 
    {
        public List<AttackRecord> AttackRecords;
    }

    public GameObject HintTalkerImage;
    public GameObject SadAlyxImage;

    public TextMeshProUGUI AttackedTimesLabel;

    public GameObject CostTextPrefab;
    public GameObject ResourcesPanel;

    private AttackRecord _firstNonAvengeRecord = null;
    private RTSBuildModeUX _mBuildMode;


    private List<Int32> _mLeanTweenIDs = new List<int>();
    private SetupState _setupState;


    public override void Setup (object setupData, Action callback)
    {
        if (setupData != null)
        {
            // A hard cast, so any other type throws. A null input gets an empty list instead,
            // which gives no rows and a count of 0.
            _setupState = (SetupState)setupData;
        }
        else
        {
            _setupState = new SetupState { AttackRecords = new List<AttackRecord>() };
        } 

        // Only the first non-avenge record is used; if every record is an avenge,
        // SetTownPostAttack is not called.
        foreach(AttackRecord record in _setupState.AttackRecords)
        {
            if( !record.IsAvenge )
            {
                _firstNonAvengeRecord = record;
                break;
            }
        }

        // A hard cast: the active UX must be an RTSBuildModeUX here, or Setup throws.
        _mBuildMode = ((RTSBuildModeUX)EVVONEX.Anvil.Anvil.ActiveUX);

        if(_firstNonAvengeRecord != null)
        {
            _mBuildMode.SetTownPostAttack(_firstNonAvengeRecord);
        }

        // populate the new UI displayed at the bottom of the popup
        int totalTrophyCountLost = 0;
        int totalGoldCountLost = 0;
        int totalWoodCountLost = 0;
        foreach (AttackRecord attackRecord in _setupState.AttackRecords)
        {
            totalTrophyCountLost += attackRecord.TrophyDelta;
            RaidableResources totalResourcesLost = attackRecord.TotalResourcesLost;

            // Gold and wood are subtracted, so resources lost become negative amounts: records
            // losing 100 and 50 gold give -150. Trophy deltas are added as they are.
            totalGoldCountLost -= totalResourcesLost.Gold.ToInt();
            totalWoodCountLost -= totalResourcesLost.Wood.ToInt();
        }

        List<CostText.CostTextData> costs = new List<CostText.CostTextData>(3);
        
        // Zero totals get no row, so the panel holds between zero and three entries.
        if (totalTrophyCountLost != 0)
        {
            costs.Add(new CostText.CostTextData { Resource = RTSResource.trophies, Amount = totalTrophyCountLost });
        }

        if (totalGoldCountLost != 0)
        {
            costs.Add(new CostText.CostTextData { Resource = RTSResource.gold, Amount = totalGoldCountLost });
        }

        if (totalWoodCountLost != 0)
        {
            costs.Add(new CostText.CostTextData { Resource = RTSResource.wood, Amount = totalWoodCountLost });
        }

        UIHelpers.SetupContainer(
            CostTextPrefab,
            ResourcesPanel,
            costs,
            (CostText costText, CostText.CostTextData costTextData) =>
            {
                costText.Setup(costTextData.Resource, costTextData.Amount, new CostText.Options{
                                                  AdjustColor = true,
                                                  FormatString = costTextData.Amount > 0 ? "+{0:n0}" : "{0:n0}",
                                                  Interactable = false,
                                              });
            });

        int numberOfAttacks = _setupState.AttackRecords.Count;
        // The singular key is used only for exactly one attack; zero attacks use the plural key.
        string attackedTimesText = (string)RTSData.LocStringFormat((numberOfAttacks == 1 ? "TimeAttacked" : "TimesAttacked"), numberOfAttacks);
        AttackedTimesLabel.SetText(attackedTimesText);

        // A trophy total of zero or more deactivates SadAlyxImage, and a negative total
        // deactivates HintTalkerImage.
        if (totalTrophyCountLost >= 0)
        {
            UIHelperExtensions.SetGameObjectActive(SadAlyxImage, false);
        }
        else
        {
            UIHelperExtensions.SetGameObjectActive(HintTalkerImage, false);
        }

        // mark each record as having been viewed
        foreach (AttackRecord attackRecord in _setupState.AttackRecords)
        {
            // One command is sent per record, during Setup.
            EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(new MarkAttackRecordViewedCommand(attackRecord.RecordId));
        }

        // Receives the original setupData, which may be null.
        base.Setup(setupData, callback);
    }

    public void OnClickBattleLog()
    {
        BuilderOverlay buildOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();

        if (buildOverlay != null)
        {
            // Focus is suppressed before this dialog closes.
            buildOverlay.SupressFocus = true;
        }
        
        OnExitButtonClicked();
        // Pushed after OnExitButtonClicked has closed this dialog.
        UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState{Tab = SocialDialog.Tab.Log});
    }
    
    public void OnClickContinue()
    {        
        BuilderOverlay buildOverlay = UIManager.Instance.GetTopDialog<BuilderOverlay>();

        if (buildOverlay != null)
        {
            buildOverlay.SupressFocus = true;
        }
        
        OnExitButtonClicked();
        LeanTween.cancelAll(_mLeanTweenIDs);
    }
}
