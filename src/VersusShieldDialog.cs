/*
 * Shows the shield panel overlaid on the versus screen. Setup registers it as
 * UIManager.VersusShieldDialog and fills in the enemy name: the user's name for PvP, the map's
 * friendly name otherwise, or "<Missing>". Without a battle sim it uses the string state passed by
 * VersusDialog. VersusDialog calls SlamInShield from StartFX and PlayOut from its own play-out.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using System;
using TMPro;
using UnityEngine;

public class VersusShieldDialog : DialogBase
{
	public Transform Shield;
	public BF3DSlam ShieldSlam;
	
	public TextMeshProUGUI PlayerName;
	public TextMeshProUGUI EnemyName;

	public BFSlider GodRibbonRight;
	public BFSlider GodRibbonLeft;
	public BFSlider ShieldSheen;
	public TipOfTheDay Tip;

	public override void Setup(object setupData, Action callback)
	{
		UIManager.VersusShieldDialog = this;

		RTSBattleSim battleSim = Anvil.BattleSim;
		if (battleSim != null)
		{
			OpponentBuilderData opponentData = battleSim.GeneratedBattle.OpponentData;
			if (battleSim.GeneratedBattle.IsPvp)
				EnemyName.text = opponentData != null && opponentData.User != null ? opponentData.User.Name : "<Missing>";
			else
				EnemyName.text = opponentData != null ? (string)opponentData.Map.FriendlyName : "<Missing>";
		}
		else
		{
			// A non-string state leaves the enemy name text unchanged.
			string opponentName = setupData as string;
			if (opponentName != null)
				UIHelperExtensions.SetText(EnemyName, opponentName);
		}

		UIHelperExtensions.SetText(PlayerName, Anvil.BuilderSim.Player.Name);

		if (callback != null)
			callback();
	}

	public void SlamInShield()
	{
		// The sheen starts only after the slam animation completes.
		ShieldSlam.Show(() =>
		{
			ShieldSheen.Show(null, -1);
		});
		GodRibbonRight.Show(null, -1);
		GodRibbonLeft.Show(null, -1);

		// The method group binds to the current UIManager.VersusDialog right here, so that
		// reference must already be set when SlamInShield runs.
		LeanTween.delayedCall(0.1f, UIManager.VersusDialog.StartShieldFX);

		BFAudioManager.PlaySound("ui_vs");

		if(Tip != null)
		{
			Tip.FadeIn();
		}
	}

	public void PlayOut()
	{
		// Delays are zeroed so that the ribbons leave immediately on play-out.
		GodRibbonRight.Delay = 0;
		GodRibbonRight.Hide();
		GodRibbonLeft.Delay = 0;
		GodRibbonLeft.Hide();

		ShieldSlam.Hide();

		if(Tip != null)
		{
			Tip.FadeOut();
		}
	}
}
