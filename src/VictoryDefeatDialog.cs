/*
 * Shows the post-battle victory or defeat screen. Setup reads a BattleCompletedEvent, picks intact
 * or burned ribbons per side, colours the backgrounds and pushes VictoryDefeatFrameDialog, keeping
 * it once the push completes. The first Show sets the god images, slides them in, schedules the
 * frame slam after 0.3 s and an automatic play-out after 3 s. A later Show plays out at once.
 * Play-out pops both dialogs, then routes to a campaign unlock dialog or the battle results load
 * screen.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VictoryDefeatDialog : DialogBaseWorld
{
	public BFFader DarkBG;

	[Header("Right God")]
	public Image GodRightBG;
	public Image GodRightImage;
	public BFSlider GodRight;
	public GameObject GodRightLeftRibbon;
	public GameObject GodRightLeftRibbonBurned;
	public GameObject GodRightRightRibbon;
	public GameObject GodRightRightRibbonBurned;

	[Header("Left God")]
	public Image GodLeftBG;
	public Image GodLeftImage;
	public BFSlider GodLeft;
	public GameObject GodLeftLeftRibbon;
	public GameObject GodLeftLeftRibbonBurned;
	public GameObject GodLeftRightRibbon;
	public GameObject GodLeftRightRibbonBurned;

	BattleCompletedEvent _battleData;
	VictoryDefeatFrameDialog _frameDialog;

	/// <summary>
	/// A value of -1 means nothing is scheduled; the properties below turn a stored id into its
	/// tween descriptor, or null.
	/// </summary>
	int _hideCallTaskId = -1;
	int _slamTaskId = -1;
	LTDescr _hideCallTask { get { return _hideCallTaskId == -1 ? null : LeanTween.description(_hideCallTaskId); } }
	LTDescr _slamTask { get { return _slamTaskId == -1 ? null : LeanTween.description(_slamTaskId); } }

	public override void Setup(object setupData, Action callback)
	{
		_battleData = setupData as BattleCompletedEvent;

		// On victory, the left (attacker) side shows intact ribbons and the right side burned
		// ones; on defeat this is reversed.
		var isVictory = _battleData.Victorious;

		//Images
		GodRightLeftRibbon.SetActive	 (!isVictory);
		GodRightLeftRibbonBurned.SetActive(isVictory);
		GodRightRightRibbon.SetActive	 (!isVictory);
		GodRightRightRibbonBurned.SetActive(isVictory);

		GodLeftLeftRibbon.SetActive		(isVictory);
		GodLeftLeftRibbonBurned.SetActive(!isVictory);
		GodLeftRightRibbon.SetActive	(isVictory);
		GodLeftRightRibbonBurned.SetActive(!isVictory);

		GodLeftBG.color = UIHelpers.HexToColor(_battleData.GeneratedBattle.AttackerGod.GodBGColor);
		GodRightBG.color = UIHelpers.HexToColor(_battleData.GeneratedBattle.DefenderGod.GodBGColor);
		
		// The outer callback runs only after the frame dialog is pushed. Until then _frameDialog
		// is null, and SlideInGods skips the frame slam.
		UIManager.Instance.PushDialog<VictoryDefeatFrameDialog>(setupData, (VictoryDefeatFrameDialog dialog) =>
		{
			_frameDialog = UIManager.Instance.GetTopDialog<VictoryDefeatFrameDialog>();

			if (callback != null)
				callback();
		});
	}

	public override void Show()
	{
		// A repeated Show skips the intro and goes straight into the animated play-out.
		if (ShownBefore)
		{
			base.Show();
			PlayOut(false);
		}
		else
		{
			base.Show();
			string godName = _battleData.GeneratedBattle.DefenderGod.GodSmallIcon;

			if(_battleData.GeneratedBattle.IsPvE && !string.IsNullOrEmpty(_battleData.GeneratedBattle.OpponentData.Map.VSImage))
			{
				godName = _battleData.GeneratedBattle.OpponentData.Map.VSImage;
			}

			string missingGod;
			// Only an FTUE battle played before FTUE completion uses the fixed left image name.
			if (!Anvil.BuilderSim.QuestManager.IsFTUEComplete && _battleData.GeneratedBattle.IsFTUEBattle)
			{
				missingGod = "ftue_vs";
			}
			else
			{
				missingGod = _battleData.GeneratedBattle.AttackerGod.GodSmallIcon;
			}

			// Anchors and pivots are mirrored by outcome; on victory the left god sits
			// middle-right and the right god middle-left.
			UIHelpers.SetGodImage(GodLeftImage, missingGod, _battleData.Victorious ? ProtoDialog.AnchorPresets.MiddleRight : ProtoDialog.AnchorPresets.MiddleLeft, _battleData.Victorious ? ProtoDialog.PivotPresets.MiddleRight : ProtoDialog.PivotPresets.MiddleLeft);
			UIHelpers.SetGodImage(GodRightImage, godName, _battleData.Victorious ? ProtoDialog.AnchorPresets.MiddleLeft : ProtoDialog.AnchorPresets.MiddleRight, _battleData.Victorious ? ProtoDialog.PivotPresets.MiddleLeft : ProtoDialog.PivotPresets.MiddleRight);

			DarkBG.Show();

			SlideInGods();
		}
	}

	public override void Hide()
	{
		base.Hide();

		// Cancels any pending automatic play-out or HideDialogs call so that it cannot fire after
		// hiding.
		if(_hideCallTask != null)
		{
			_hideCallTask.cancel();
		}
	}
	
	public override void OnExitButtonClicked()
	{
		if(_hideCallTask != null)
		{
			_hideCallTask.cancel();
		}

		// A forced play-out skips the exit animations and pops the dialogs immediately.
		PlayOut(true);
	}

	private void SlideInGods()
	{
		//god and ribbon 
		GodRight.Show(null, -1);
		GodLeft.Show(null, -1);

		// if the delayed call to slam in the frame doesn't exist, make it
		if(_frameDialog != null && _slamTask == null)
			_slamTaskId = LeanTween.delayedCall(0.3f, _frameDialog.PlayInFrame).id;

		// Schedules the automatic play-out 3 s after the slide-in, keeping its id so that Hide or
		// the exit button can cancel it.
		_hideCallTaskId = LeanTween.delayedCall(3f, () =>
		{
			PlayOut();
		}).id;
	}

	private void PlayOut(bool force = false)
	{
		if (force)
		{
			if(_hideCallTask != null)
			{
				_hideCallTask.cancel();
			}

			HideDialogs();
		}
		else
		{
			DarkBG.Hide();

			//god and ribbon 
			GodRight.Hide(null, -1);
			GodLeft.Hide(null, -1);

			// The id is overwritten with the HideDialogs call, so a later cancel targets the 1.3 s
			// pop rather than the finished auto play-out.
			_hideCallTaskId = LeanTween.delayedCall(1.3f, HideDialogs).id;

			if(_frameDialog != null)
			{
				_frameDialog.PlayOut();
			}
		}
	}

	private void HideDialogs()
	{
		UIManager.Instance.PopDialog<VictoryDefeatFrameDialog>();
		// Pops the frame dialog first, then this dialog.
		UIManager.Instance.PopDialog(this);
		//if bather state is not null, push the results load screen
		if (_battleData != null)
		{
			// A PvE battle checks for campaign unlock celebrations before showing results; other
			// battles go straight to results.
			if (_battleData.GeneratedBattle.IsPvE)
			{
				CheckUnlockedCampaignProgress();
			}
			else
			{
				UIManager.Instance.PushBattleResultsLoadScreen(_battleData);
			}
		}
	}
	
	private void CheckUnlockedCampaignProgress()
	{
		foreach (var key in new List<ProtoId>(Anvil.BuilderSim.CampaignUnlockCelebrationProgress.Keys))
		{
			var campaign = key.Proto as ProtoCampaign;
			// Only a campaign whose required god is the current god and whose celebration progress
			// is 0 qualifies.
			if (campaign == null || campaign.requiredGod != Anvil.BuilderSim.GetCurrentGodName() || Anvil.BuilderSim.CampaignUnlockCelebrationProgress[campaign.Id] != 0)
				continue;

			// Here the results load screen is pushed only when the unlock dialog closes.
			UIManager.Instance.PushDialog<CampaignUnlockDialog>(new CampaignUnlockDialog.SetupState { ProtoCampaign = campaign, CloseCallback = () =>
			{
				UIManager.Instance.PushBattleResultsLoadScreen(_battleData);
			}});

			// Setting progress to 1 makes the filter above skip this campaign from then on.
			var cmd = new EVVONEX.PELMEVEL.RTS.UpdateCampaignCelebrationCommand(campaign.Id, 1);
			if (cmd.CanExecute(Anvil.BuilderSim))
				EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);

			//Only show one dialog at a time.
			return;
		}
		// Reached only when no campaign qualifies.
		UIManager.Instance.PushBattleResultsLoadScreen(_battleData);
	}
}
