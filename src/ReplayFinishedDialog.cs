/*
 * Handles the dialog shown when a battle replay ends. Setup needs a BattleCompletedEvent as its
 * state. It names the winner using the battle summary, or the current replay record as a fallback,
 * and shows sharing only to the attacker or defender. The button handlers push a load screen whose
 * callback replays the battle, returns to the builder, or opens sharing.
 */
using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using System;
using System.Diagnostics;
using TMPro;
using Debug = UnityEngine.Debug;

public class ReplayFinishedDialog : DialogBase
{
	public TextMeshProUGUI Title;
	public BFButton ShareButton;

	private BattleCompletedEvent _battle;

	public override void Setup(object state, Action callback)
	{
		_battle = state as BattleCompletedEvent;

		var LatestReplay = Anvil.BuilderSim.AttackRecordManager.CurrentReplayRecord;

		var myID = Anvil.BuilderSim.Player.BFID;

		var atckrName = _battle.BattleSummary.Attacker.Name;
		// The defender name falls back to "Defender" when there is no replay record or it has no
		// defender info.
		var deffName = LatestReplay != null && LatestReplay.DefenderInfo != null ? LatestReplay.DefenderInfo.Name : "Defender";

		// An attacker BFID of 2 or less is not treated as a usable player, so the name from the
		// replay record is preferred when there is one.
		if (atckrName.IsNullOrEmpty() || _battle.BattleSummary.Attacker.BFID <= 2L)
		{
			// try and get the attacker name from the LatestReplay object if the BattleCompleteEvent couldn't get it from the BattleSummary
			if (LatestReplay != null && LatestReplay.AttackerInfo != null)
			{
				atckrName = LatestReplay.AttackerInfo.Name;
			}
		} 

		// Victorious true means the attacker's name is shown as the winner; otherwise the
		// defender's name is shown.
		UIHelperExtensions.SetText(Title, RTSData.LocStringFormat("{0} Won!", _battle.Victorious ? atckrName : deffName));

		// only show the share button if you were the attacker or defender in the replay
		ShareButton.transform.parent.gameObject.SetActive(_battle.BattleSummary.Attacker.BFID == myID || _battle.BattleSummary.Defender.BFID == myID);

		// The base setup runs only after the title and share button have been set.
		base.Setup(state, callback);
	}


	public void OnClickWatchAgain()
	{
		UIManager.Instance.PushLoadScreenWithCallback(() =>
		{
			Anvil.UxManager.StartBattleReplay(Anvil.BattleReplay, Anvil.BattleSim.FilmReplayKey, true);
		},  RTSData.LocString("Loading Replay"));
	}
	
	public void OnClickHome()
	{
		var pb = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_load_screen_text");
		var ExitButtonText = pb.GetString("text");

		UIManager.Instance.PushLoadScreenWithCallback(() =>
		{
			Hide();
			UIManager.Instance.PopDialog<BattleOverlay>();
			UIManager.Instance.DialogNameToPopLoadScreen = "BuilderOverlay";

			// ReturnAction is assigned before ReturnToBuilderAfterBattle is called. Its stopwatch
			// starts inside the action, so the logged time covers only popping the load screen.
			Anvil.UxManager.ReturnAction = () =>
			{
				var sw = Stopwatch.StartNew();
				UIManager.Instance.PopLoadScreen();
				Anvil.Session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, "LeaveBattle", sw.ElapsedMilliseconds, UIManager.Instance.DialogNameToPopLoadScreen);
			};

			Anvil.UxManager.ReturnToBuilderAfterBattle(false, false);
		}, ExitButtonText);
	}

	public void OnClickShare()
	{
		var atkMgr = Anvil.BuilderSim.AttackRecordManager;
		// Sharing needs a current replay record that passes CanShare; otherwise a cooldown message
		// box is shown.
		if (atkMgr != null && atkMgr.CurrentReplayRecord != null && atkMgr.CurrentReplayRecord.CanShare(Anvil.BuilderSim))
		{
			UIManager.Instance.PushDialog<ShareDialog>(new ShareDialog.SetupData
			{
				type = ShareDialog.ShareEventType.BattleShare,
				attackRecord = atkMgr.CurrentReplayRecord,
				battleSum = _battle.BattleSummary,
				callback = () =>
				{
					// Once the share dialog invokes its callback, the share button is made
					// unavailable.
					ShareButton.SetAvailable(false);
				}

			});
		}
		else
		{
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("cannot_share"),
				RTSData.LocString("share_cooldown_message"));
		}
	}
	
	public void OnClickContinue()
	{
		// The stopwatch starts at the click, so the "Step1" metric measures the time from the
		// click until the load screen callback runs.
		var m_watchStopwatch = Stopwatch.StartNew();

		var pb = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_load_screen_text");
		var ExitButtonText = pb.GetString("text");

		UIManager.Instance.PushLoadScreenWithCallback(() =>
		{
			Hide();
			UIManager.Instance.PopDialog<BattleOverlay>();
			Anvil.Session.ClientMetrics.LogMetric(TimedMetricTracker.LogLevels.Minimal, "LeaveBattle", m_watchStopwatch.ElapsedMilliseconds, "Step1");
			Anvil.UxManager.ReturnToBuilderAfterBattle(false, false);
		}, ExitButtonText);
	}
}
