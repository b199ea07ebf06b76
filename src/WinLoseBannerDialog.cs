/*
 * Shows the end-of-battle banner with a victory or defeat badge, a darkening layer on defeat, and
 * the current god's background and icon. On defeat the background is grayscaled and the icon
 * anchored left; on victory it stays in color and is anchored right. Show fades in the background
 * and, on victory only, turns on the burst effect after 0.37 seconds.
 */
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using UnityEngine.UI;
using EVVONEX;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Anvil;

public class WinLoseBannerDialog : DialogBase
{
    public GameObject VictoryBadge;
    public GameObject DefeatBadge;
    public Image GodImage;
    public GameObject BurstFX;
    public BFFader FadeInBackground;
    public Image ColoredGodBackground;
    public GameObject DefeatDarken;

    public class SetupState
    {
        public bool victory;
        public Action CloseCallback;
    }

    private SetupState _setupState;

    public override void Setup(object state, Action callback)
    {
        _setupState = state as SetupState;
        // state must be a SetupState; the as-cast result is read without a null check.
        OnCloseAction = _setupState.CloseCallback;

        VictoryBadge.SetGameObjectActive(_setupState.victory);
        DefeatBadge.SetGameObjectActive(!_setupState.victory);

        DefeatDarken.SetGameObjectActive(!_setupState.victory);

        // A null material gives the default rendering on victory; defeat uses the grayscale
        // material.
        ColoredGodBackground.material = _setupState.victory ? null : UIManager.Instance.UiGrayscaleMaterial2DRect;
        var currentGod = Anvil.BuilderSim.GetCurrentGod();

        ColoredGodBackground.SetSprite(UIManager.GetUISpriteByName(currentGod.VersusBackgroundImage));

        UIHelpers.SetGodImage(GodImage, currentGod.GodSmallIcon, _setupState.victory ? ProtoDialog.AnchorPresets.MiddleRight : ProtoDialog.AnchorPresets.MiddleLeft, _setupState.victory ? ProtoDialog.PivotPresets.MiddleRight : ProtoDialog.PivotPresets.MiddleLeft);

        base.Setup(state, callback);
    }

    public override void Show()
    {
        base.Show();

        FadeInBackground.Show();

        if (_setupState.victory)
        {
            LeanTween.delayedCall(0.37f, () =>
            {
                // we want the burst FX to come out after the exit banner comes in
                BurstFX.SetActive(true);
            });
        }
    }
}
