/*
 * Fills one attack-log row from an AttackRecord and lets the player view the replay or share the
 * attack. SetData keeps the record for both click handlers. ClickViewReplay asks the session for
 * the replay. On success it sets a return action and starts the battle replay behind a load
 * screen. Any failure marks the record as having no replay and shows a message box.
 */
using EVVONEX.Anvil;

public class AttackedLog : UnityEngine.MonoBehaviour
{
    public TMPro.TextMeshProUGUI Name;
    public UnityEngine.UI.Text Level;
    public TMPro.TextMeshProUGUI Defeated;
    public UnityEngine.UI.Text Gold;
    public UnityEngine.UI.Text Wood;
    public UnityEngine.UI.Text Laurels;

    /// <summary>
    /// Null until SetData runs; the replay and share handlers depend on it.
    /// </summary>
    private EVVONEX.PELMEVEL.RTS.AttackRecord mRecordData;

    public void SetData(EVVONEX.PELMEVEL.RTS.AttackRecord record)
    {
        mRecordData = record;
        // The viewer counts as defender when the record's defender id equals the session id.
        var iAmDefender = mRecordData.DefenderInfo.BFID == EVVONEX.Anvil.Anvil.Session.BFID;
        Name.text = record.AttackerInfo.Name;
        Level.text = record.AttackerInfo.Level.ToString();

        // The avenge case applies only when the viewer is not the defender and shows stolen
        // totals. Otherwise, any stars count as "Defeat" with lost totals; for example, 2 stars
        // gives Defeat and 0 stars gives Victory.
        if (!iAmDefender && record.IsAvenge)
        {
            Gold.text = mRecordData.TotalResourcesStolen.Gold.ToString();
            Wood.text = mRecordData.TotalResourcesStolen.Wood.ToString();
            Defeated.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Avenged!"));
        }
        else if (record.NumStars > 0)
        {
            Gold.text = mRecordData.TotalResourcesLost.Gold.ToString();
            Wood.text = mRecordData.TotalResourcesLost.Wood.ToString();
            Defeated.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Defeat"));
        }
        else
        {
            Gold.text = mRecordData.TotalResourcesLost.Gold.ToString();
            Wood.text = mRecordData.TotalResourcesLost.Wood.ToString();
            Defeated.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Victory"));
        }  

        // The trophy change is shown as a raw number, so its sign comes from the value.
        Laurels.text = record.TrophyDelta.ToString();
    }

    public void ClickViewReplay()
    {
        if (mRecordData != null)
        {
            EVVONEX.Anvil.Anvil.Session.GetReplay(
                mRecordData, 
                OnGetReplaySuccess, 
                OnGetReplayError);
        }
        else
        {
            // Reached only when SetData has not run yet.
            BFDebug.Assert("Trying to click ViewReplay when the log has no replay");
        }
    }

    public void ClickShare()
    {
        // Sharing needs a record and CanShare against the builder sim; otherwise the cooldown
        // message appears.
        if (mRecordData != null && mRecordData.CanShare(EVVONEX.Anvil.Anvil.BuilderSim ))
        {
            ShareAttack();
        }
        else
        {
            UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("cannot_share"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("share_cooldown_message"), null, null);
        }
    }

    private void ShareAttack()
    {
        UIManager.Instance.PushDialog<ShareDialog>(new ShareDialog.SetupData { 
            type = ShareDialog.ShareEventType.BattleShare,
            attackRecord = mRecordData}, null);
    }

    private void OnGetReplaySuccess(string replayKey, EVVONEX.PELMEVEL.RTS.SimulationReplay replay)
    {
        EVVONEX.PELMEVEL.RTS.BattleSimReplay battleReplay = replay as EVVONEX.PELMEVEL.RTS.BattleSimReplay;

        // An empty key, or a replay that is not a BattleSimReplay, goes through the error path.
        if (string.IsNullOrEmpty(replayKey) || battleReplay == null)
        {
            OnGetReplayError();
            return;
        }

        // Set before the replay starts, so returning from it pops CampaignMenu and the load
        // screen.
        EVVONEX.Anvil.Anvil.UxManager.ReturnAction = delegate
        {
            UIManager.Instance.PopDialog<CampaignMenu>();
            UIManager.Instance.PopLoadScreen(.5f);
        };

        // The replay is started from the load screen's callback, with 0.5 as the timing argument.
        UIManager.Instance.PushLoadScreenWithCallback(delegate
        {
            EVVONEX.Anvil.Anvil.UxManager.StartBattleReplay(battleReplay, replayKey, false);
        }, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Loading Replay"), .5f);
    }

    private void OnGetReplayError(string error = null)
    {
        // Whatever error arrived is replaced by the localized message. HasReplay is cleared on the
        // shared record.
        error = EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("replay_no_longer_available");
        mRecordData.HasReplay = false;
        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly,
            EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("can't_view_replay"),
            error,null, null);
    }
}
