/*
 * Drives the pre-battle versus screen. Setup stores SetupData, registers this dialog as
 * UIManager.VersusDialog, runs the callback and opens VersusShieldDialog with the opponent's name.
 * Show picks the god sprites and slides the gods in. When the left god lands, StartFX asks the
 * shield dialog to slam in; that dialog calls StartShieldFX back, and LoadedCallback fires 2 s
 * later. PlayOut hides everything, has BattleOverlay deal cards, then releases both dialogs and
 * clears their static references. World sound stays off from Show until Cleanup.
 */
using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UI = UnityEngine.UI;


using EVVONEX.PELMEVEL.RTS;

public class VersusDialog : DialogBaseWorld
{
	/// <summary>
	/// Passed as Setup's state. LeftGodOverrideSprite matters only before FTUE is complete, and
	/// IsFake additionally starts battle music in Show.
	/// </summary>
	public sealed class SetupData
	{
		public Action LoadedCallback;
		public GeneratedBattle Battle;
		public bool IsFake;
		public string LeftGodOverrideSprite = string.Empty;
	}

	public BFFader DarkBG;

	public UI.Image GodRightBG;
	public UI.Image GodRightImage;
	public BFSlider GodRight;
	public BFSlider GodRightImageSlider;
	public BFSlider GodRightRibbon;
	public GameObject GodRightHidingRibbon;

	public UI.Image GodLeftBG;
	public UI.Image GodLeftImage;
	public BFSlider GodLeft;
	public BFSlider GodLeftImageSlider;
	public BFSlider GodLeftRibbon;
	public GameObject GodLeftHidingRibbon;

	public RectTransform GoldBar;

	public GameObject ShieldFX;
	public RectTransform Shield;

	SetupData _setupData;

	public override void Setup(object setupData, Action callback)
	{
		_setupData = setupData as SetupData;

		// VersusShieldDialog reads this static to call StartShieldFX; PlayOutElements clears it.
		UIManager.VersusDialog = this;

		if(callback != null)
		{
			callback();
		}

		string opponentName = string.Empty;

		// The name stays empty when there is no setup data, battle or opponent user.
		if (_setupData != null && _setupData.Battle != null && _setupData.Battle.OpponentData.User != null)
			opponentName = _setupData.Battle.OpponentData.User.Name;

		UIManager.Instance.ShowDialog<VersusShieldDialog>(opponentName);
	}

	public override void Show()
	{
		base.Show();

		// Show assumes Setup received a SetupData with a Battle; otherwise this line throws.
		GeneratedBattle generatedBattle = _setupData.Battle;

		string leftSpriteOverrideName;
		string rightSpriteOverrideName;

		// After FTUE, both sides use the gods' small icons. Before it, the left side uses the
		// override or the "ftue_b_image" property, and the right side uses a fixed name only for
		// the FTUE battle.
		if (Anvil.BuilderSim.QuestManager.IsFTUEComplete)
		{
			leftSpriteOverrideName = generatedBattle.AttackerGod.GodSmallIcon;
			rightSpriteOverrideName = generatedBattle.DefenderGod.GodSmallIcon;
		}
		else
		{
			if (string.IsNullOrEmpty(_setupData.LeftGodOverrideSprite))
			{
				ProtoPropertyBag pb = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_versus_dialog");
				leftSpriteOverrideName = pb.GetString("ftue_b_image");
			}
			else
				leftSpriteOverrideName = _setupData.LeftGodOverrideSprite;

			if (generatedBattle.IsFTUEBattle)
			{
				rightSpriteOverrideName = "ftue_hades";
			}
			else
			{
				rightSpriteOverrideName = generatedBattle.DefenderGod.GodSmallIcon;
			}
		}

		// A PvE map's VS image replaces the right-hand sprite in either branch.
		if (generatedBattle.IsPvE && !string.IsNullOrEmpty(generatedBattle.OpponentData.Map.VSImage))
		{
			rightSpriteOverrideName = generatedBattle.OpponentData.Map.VSImage;
		}

		// The base name gets a side suffix, so base "x" loads sprite "x_Left" and "x_Right" on the
		// other side.
		GodLeftImage.sprite = UIManager.GetUISpriteByName(leftSpriteOverrideName + "_Left");
		GodRightImage.sprite = UIManager.GetUISpriteByName(rightSpriteOverrideName + "_Right");

		GodLeftBG.sprite = UIManager.GetUISpriteByName(generatedBattle.AttackerGod.VersusBackgroundImage);
		GodRightBG.sprite = UIManager.GetUISpriteByName(generatedBattle.DefenderGod.VersusBackgroundImage);


		DarkBG.Show();

		SlamInGods();

		if(_setupData.IsFake)
		{
			// Music is started here only for fake battles, going to BattleStart and then straight
			// to ActiveBattle.
			RTSBaseModeUX.StartMusic(MusicState.BattleStart, false);
			RTSBaseModeUX.StartMusic(MusicState.ActiveBattle, false);
		}

		// Cleanup re-enables world sound.
		Anvil.DisableWorldSound = true;
	}

	/// <summary>
	/// Starts all sliders together. Only the left god's completion is hooked, so the effects begin
	/// when it lands.
	/// </summary>
	private void SlamInGods()
	{
		//god and ribbon 
		GodRight.Show(null, -1);

		// when done start playing the shield effect.
		GodLeft.Show(StartFX, -1);

		GodRightRibbon.Show(null, -1);

		//show messed up god images to use after fx
		GodLeftImageSlider.Show(null, -1);
		GodLeftRibbon.Show(null, -1);

		GodRightImageSlider.Show(null, -1);
	}

	private void StartFX()
	{
		//broken Ribbon off
		GodLeftHidingRibbon.SetActive(false);
		GodRightHidingRibbon.SetActive(false);


		GoldBar.gameObject.SetActive(true);

		if (UIManager.VersusShieldDialog != null)
		{
			UIManager.VersusShieldDialog.SlamInShield();
		}

		// LoadedCallback is delayed 2 s so that the shield slam plays before loading continues.
		LeanTween.delayedCall(2f, _setupData.LoadedCallback);
	}

	public void StartShieldFX()
	{
		ShieldFX.SetActive(true);
	}

	public void PlayOut()
	{
		// Waits 1 s before removing the versus elements.
		LeanTween.delayedCall(1f, PlayOutElements);
	}

	private void PlayOutElements()
	{
		GoldBar.gameObject.SetActive(false);
		ShieldFX.SetActive(false);

		DarkBG.Hide();

		//god and ribbon 
		GodRight.Hide(null, -1);
		// When the left god finishes hiding, the top BattleOverlay fades its panel in, closes the
		// "Battle" transition metric once that fade completes, and deals cards.
		GodLeft.Hide(() =>
		{
			BattleOverlay battleDialog = UIManager.Instance.GetTopDialog<BattleOverlay>();
			if (battleDialog != null)
			{
				battleDialog.PanelFader.Show(()=>
				{
					UIManager.Instance.FinishTransitionMetric("Battle");
				}, true);
				battleDialog.DealCards(true);
			}
		}, -1);

		UIManager.VersusShieldDialog.PlayOut();

		// Releases both dialogs 1 s after play-out starts, clearing the static references
		// alongside them.
		LeanTween.delayedCall(1f, () =>
		{
			UIManager.VersusDialog = null;

			UIManager.Instance.ReleaseDialog(UIManager.VersusShieldDialog);
			UIManager.VersusShieldDialog = null;

			UIManager.Instance.ReleaseDialog(this);
		});
	}

	public override void Cleanup()
	{
		base.Cleanup();
		Anvil.DisableWorldSound = false;
	}
}
