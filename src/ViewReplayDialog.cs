/*
 * Shows one past battle from either a feed message or an attack record and offers its replay or
 * the opponent's profile. Setup resolves the record, decoding it from the message payload when
 * none is given and filling in missing names. Viewing a replay fetches it, then starts it behind a
 * load screen with the setup's return callback. In avenge mode no record is resolved and the
 * replay button is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

using EVVONEX;
using EVVONEX.Core.Localization;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Server;
using EVVONEX.Session;
using Anvil = EVVONEX.Anvil;

public class ViewReplayDialog : DialogBase 
{
    /// <summary>
    /// The caller supplies either FeedMessage or AttackRecord; IsAvenge skips record handling
    /// entirely.
    /// </summary>
    public class SetupState
	{
		public FeedMessage FeedMessage;

        public AttackRecord AttackRecord;
        
        public Action ViewReplayCallback;

        public bool IsAvenge;
    }

	public TextMeshProUGUI Title;
    public TextMeshProUGUI ButtonLabel;
	public TextMeshProUGUI Date;
	public Image Image;

    public BFButton ReplayButton;
    public Image PlayButton;

    AttackRecord _record;

    ViewReplayDialog.SetupState _setupState;

    public GameObject ProfileButton;

	public override void Setup(object state, Action callback)
	{
		_setupState = state as ViewReplayDialog.SetupState;

        if (!_setupState.IsAvenge)
        {
            if (_setupState.AttackRecord == null)
            {
                // The record is decoded from a base64 string in the message payload.
                var str = _setupState.FeedMessage.GetStringFromPayload("sval", string.Empty);
                _record = AttackRecord.SerializeFromBase64(str);
                Anvil.Anvil.Session.UpdateReplaysStatus(new List<AttackRecord>() {_record}, null);
                // An empty name or the placeholder "A" is replaced. The attacker gets the message
                // owner's name when the owner attacked and the local player's name otherwise; if
                // the local player defended, the defender gets the local player's name instead.
                if (_record.AttackerInfo.Name.IsNullOrEmpty() || _record.AttackerInfo.Name == "A")
                {
                    var isYou = _record.AttackerInfo.BFID == Anvil.Anvil.Session.BFID || _setupState.FeedMessage.OwnerId == _record.AttackerInfo.BFID;
                    if (isYou)
                    {
                        if (_setupState.FeedMessage.OwnerId == _record.AttackerInfo.BFID)
                        {
                            _record.AttackerInfo.Name = _setupState.FeedMessage.OwnerName;
                        }
                        else
                        {
                            _record.AttackerInfo.Name = Anvil.Anvil.BuilderSim.Player.Name;
                        }
                    }
                    else if (_record.DefenderInfo.BFID == Anvil.Anvil.Session.BFID)
                    {
                        _record.DefenderInfo.Name = Anvil.Anvil.BuilderSim.Player.Name;
                    }
                }
            }
            else
            {
                _record = _setupState.AttackRecord;
            }

            if (_record.DefenderInfo.BFID == -1 && _record.AttackerInfo.BFID == Anvil.Anvil.BuilderSim.Player.BFID)
            {
                ProfileButton.SetActive(false);
            }
        }
        else
        {
            PlayButton.gameObject.SetActive(false);
            ReplayButton.interactable = false;
        }
        
        ButtonLabel.SetText((string)((_setupState.IsAvenge)? RTSData.LocString("Avenge") : RTSData.LocString("View Profile")));
        Title.SetText((string)((_setupState.IsAvenge)? RTSData.LocString("Avenge") : RTSData.LocString("View Replay")));
        
        if (_setupState.FeedMessage != null)
        {
            // Feed timestamps are milliseconds since the Unix epoch and are turned into a UTC
            // DateTime; without a message, the record's StartTime is used instead.
            Date.SetText(UIHelpers.PastTimeToString(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromMilliseconds(_setupState.FeedMessage.Timestamp)));
        }
        else
        {
            Date.SetText(UIHelpers.PastTimeToString(_setupState.AttackRecord.StartTime));
        }

		Image.sprite = UIManager.GetUISpriteByName ("HeadToTown");

        base.Setup(state, callback);
    }

    public void OnClickViewProfile()
    {
        // When the local player was the attacker, the defender's profile is requested; otherwise
        // the attacker's is.
        bool IsRecordDefender = _record.AttackerInfo.BFID == Anvil.Anvil.BuilderSim.Player.BFID;
        Anvil.Anvil.Session.GetUserInfoByBFID(IsRecordDefender ? _record.DefenderInfo.BFID: _record.AttackerInfo.BFID, (Response response) =>
        {
            var userInfo = UIHelpers.GetProfile(response);
            if (userInfo != null)
            { 
                // Stores the profile dialog push as this dialog's close action, then exits. A
                // response with no profile leaves the dialog open.
                OnCloseAction = () => UIManager.Instance.PushDialog<ProfileDialog>(new ProfileDialog.SetupState()
                {
                    userInfo = userInfo
                });
                OnExitButtonClicked();
            }
        });
    }

    public void OnClickViewReplay()
    {
        if (_setupState.IsAvenge)
        {
            return;
        }

        // Both the success handler and the error handler hide the connecting popup shown here.
        UIManager.Instance.ShowConnectingPopup(false);

        Anvil.Anvil.Session.GetReplay(_record, OnGetReplaySuccess, OnGetReplayError);
    }

    void OnGetReplaySuccess(string replayKey, SimulationReplay replay)
    {
        UIManager.Instance.HideConnectingPopup();

        var battleReplay = replay as BattleSimReplay;

        // A missing key, or a replay that is not a battle replay, is handled as a fetch error.
        if (string.IsNullOrEmpty(replayKey) || battleReplay == null)
        {
            OnGetReplayError();
            return;
        }

        UIManager.Instance.PushLoadScreenWithCallback(() =>
        {
            // These run inside the load screen callback, so the return action and current record
            // are set just before the replay starts.
            Anvil.Anvil.UxManager.ReturnAction = _setupState.ViewReplayCallback;
            Anvil.Anvil.BuilderSim.AttackRecordManager.CurrentReplayRecord = _record ;
            Anvil.Anvil.UxManager.StartBattleReplay(battleReplay, replayKey);
            
        }, RTSData.LocString("Loading Replay"));
    }

    void OnGetReplayError(string error = null)
    {
        UIManager.Instance.HideConnectingPopup();

        // Any error text passed in is replaced by a fixed localized message, and the record is
        // marked as having no replay.
        error = RTSData.LocString("replay_no_longer_available");
        _record.HasReplay = false;
        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("can't_view_replay"), (LocalizedString)error, null, null);
    }
}
