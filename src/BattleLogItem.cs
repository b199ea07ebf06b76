/*
 * Renders one battle-log entry from the viewer's side of an AttackRecord: result text and colour,
 * opponent name and guild, elapsed time, star sprites and a row of reward amounts. Setup works out
 * whether the session player was attacker or defender, writes the player's current name into that
 * side of the record, and picks the resource totals that SetupRewards then lays out. OnClick opens
 * a ViewReplayDialog when the record has a replay; that dialog's callback reopens the social
 * dialog on its log tab.
 */
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class BattleLogItem : UnityEngine.MonoBehaviour
{
    public UnityEngine.UI.Image BGImage;

    public TMPro.TextMeshProUGUI VictoryText;
    public TMPro.TextMeshProUGUI Username;
    public TMPro.TextMeshProUGUI GuildName;
    public TMPro.TextMeshProUGUI Duration;

    public TMPro.TextMeshProUGUI TapToReplayLabel;

    public UnityEngine.UI.Image[] Stars;

    public UnityEngine.Color VictoryColor;
    public UnityEngine.Color DefeatColor;
    public UnityEngine.GameObject RewardsPanel;
    public UnityEngine.GameObject CostTextPrefab;

    bool _expanded;
    /// <summary>
    /// True when the session id matches the attacker id; set in Setup.
    /// </summary>
    bool _attacker;

    bool _hasReplay;

    AttackRecord _record;

    /// <summary>
    /// The stolen or lost totals chosen in Setup for the reward row.
    /// </summary>
    RaidableResources _raidableResources;

    public void Setup(AttackRecord record)
    {
        _record = record;
        // Formats the elapsed time since StartTime into a localized "{0} ago" string.
        Duration.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocStringFormat("{0} ago", UIHelpers.PastTimeToString(record.StartTime)));

        _attacker = (_record.AttackerInfo.BFID == EVVONEX.Anvil.Anvil.Session.BFID);

        // Set name, victory logo, and bgimage, depending on which ID matches this account
        if (_attacker)
        {
            // Overwrites the name stored in the record itself with the player's current name.
            _record.AttackerInfo.Name = EVVONEX.Anvil.Anvil.BuilderSim.Player.Name;
            VictoryText.SetText(record.WasDefenderDefeated ? EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Victory!") : EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Defeat!"));
            BGImage.color = record.WasDefenderDefeated ? VictoryColor : DefeatColor;

            // As attacker, a win shows stolen resources and a loss shows lost resources.
            _raidableResources = record.WasDefenderDefeated ? record.TotalResourcesStolen : record.TotalResourcesLost;
            

            Username.SetText(record.DefenderInfo.Name);
            GuildName.SetText(record.DefenderInfo.GuildName ?? string.Empty);

            SetupRewards(true);
        }
        else if (_record.DefenderInfo.BFID == EVVONEX.Anvil.Anvil.Session.BFID)
        {
            _record.DefenderInfo.Name = EVVONEX.Anvil.Anvil.BuilderSim.Player.Name;
            VictoryText.SetText(!record.WasDefenderDefeated ? EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Victory!") : EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Defeat!"));
            BGImage.color = !record.WasDefenderDefeated ? VictoryColor : DefeatColor;

            // As defender, the mapping is inverted: holding (defender not defeated) shows stolen
            // totals, and being defeated shows lost totals.
            _raidableResources = !record.WasDefenderDefeated ? record.TotalResourcesStolen : record.TotalResourcesLost;

            Username.SetText(record.AttackerInfo.Name);
            GuildName.SetText(record.AttackerInfo.GuildName ?? string.Empty);

            SetupRewards(false);
        }

        // HasReplay is nullable; null is treated as no replay.
        _hasReplay = record.HasReplay ?? false;
        TapToReplayLabel.gameObject.SetActive(_hasReplay);

        SetupStars(record.NumStars);
    }

    void SetupStars(int num)
    {
        // Example: num 2 with three star images gives On, On, Off.
        for (int i = 0; i < Stars.Length; ++i)
        {
            Stars[i].sprite = UIManager.GetUISpriteByName( i < num ? "Star_On" : "Star_Off");
        }
    }

    void SetupRewards(bool victory)
    {
        // Capacity covers trophies, gold and wood; each is added only when non-zero, so the row
        // may be empty.
        List<CostText.CostTextData> resources = new List<CostText.CostTextData>(3);
        if (_record.TrophyDelta != 0)
        {
            resources.Add(new CostText.CostTextData { Resource = RTSResource.trophies, Amount = _record.TrophyDelta });
        }

        if (_raidableResources.Gold != 0)
        {
            resources.Add(new CostText.CostTextData { Resource = RTSResource.gold, Amount = _raidableResources.Gold.ToInt() });
        }

        if (_raidableResources.Wood != 0)
        {
            resources.Add(new CostText.CostTextData { Resource = RTSResource.wood, Amount = _raidableResources.Wood.ToInt() });
        }

        UIHelpers.SetupContainer<CostText, CostText.CostTextData>(
            CostTextPrefab,
            RewardsPanel,
            resources,
            (CostText costText, CostText.CostTextData resource) => {
                // Gold and wood get "+" when the victory argument is true and "-" otherwise.
                // Trophies get "+" only for a positive delta, so -12 keeps its own minus sign from
                // formatting.
                CostText.Options costOptions = resource.Resource != RTSResource.trophies ? new CostText.Options { AdjustColor = false, FormatString = victory ? "+{0}" : "-{0}", Interactable = false} :
                    new CostText.Options { AdjustColor = false, FormatString = (_record.TrophyDelta > 0 ? "+" : string.Empty) + "{0}", Interactable = false };

                costText.Setup(resource.Resource, resource.Amount, costOptions);
            });
    }

    public void OnClick()
    {
        // Only open a replay if this replay has one
        if (!_hasReplay)
        {
            return;
        }

        UIManager.Instance.PushDialog<ViewReplayDialog>(new ViewReplayDialog.SetupState
            {
                AttackRecord = this._record, ViewReplayCallback = () =>
                {
                    // Names the dialog whose arrival should clear the load screen; its push
                    // callback also pops it.
                    UIManager.Instance.DialogNameToPopLoadScreen = "SocialDialog";
                    UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState
                    {
                        Tab = SocialDialog.Tab.Log,
                        BattleLogAttacks = _record.AttackerInfo.BFID == EVVONEX.Anvil.Anvil.Session.BFID
                    }, dialog => { UIManager.Instance.PopLoadScreen(.5f); });
                }, IsAvenge = _record.IsAvenge
            }, null);
    }
}
