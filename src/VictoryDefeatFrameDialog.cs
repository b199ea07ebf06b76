/*
 * Shows the frame overlay on the victory/defeat screen. Setup activates only the frame matching
 * the outcome. PlayInFrame, which VictoryDefeatDialog schedules, slams in the victory frame after
 * 0.1 s with its effects and sound, or shows and tilts the defeat frame and turns on its emission
 * effects. PlayOut hides whichever frame is in use.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

public class VictoryDefeatFrameDialog : DialogBaseWorld
{
    public BF3DSlam VictoryFrameSlam;
    public List<GameObject> VictoryFX;

    public BFSlider DefeatFrame;
    public List<GameObject> DefeatEmissionFX;

    BattleCompletedEvent _battleData;

    public override void Setup(object setupData, Action callback)
    {
        _battleData = setupData as BattleCompletedEvent;

        // Setup needs a BattleCompletedEvent; any other state makes _battleData null and this line
        // throws.
        VictoryFrameSlam.gameObject.SetActive(_battleData.Victorious);
        DefeatFrame.gameObject.SetActive(!_battleData.Victorious);

        if (callback != null)
            callback();
    }

    public void PlayInFrame()
    {
        if (_battleData.Victorious)
        {
            LeanTween.delayedCall(0.1f, SlamInVictory);

        }
        else
        {
            DefeatFrame.Show();

            SlamInDefeat();

            for (var i = 0; i < DefeatEmissionFX.Count; i++)
            {
                var effect = DefeatEmissionFX[i];

                // Null entries in the effect list are skipped.
                if (effect != null)
                {
                    effect.SetActive(true);
                }
            }
        }
    }

    private void SlamInVictory()
    {
        // Guards the delayed call in case the frame has been destroyed in the meantime.
        if (VictoryFrameSlam == null || VictoryFrameSlam.gameObject == null)
            return;

        VictoryFrameSlam.transform.localScale = new Vector3(2, 2, 2);
        VictoryFrameSlam.Show();
        StartVictoryFX();
        BFAudioManager.PlaySound("ui_victory");
    }

    private void SlamInDefeat()
    {
        if (DefeatFrame == null || DefeatFrame.gameObject == null)
            return;

        // Tilts the frame to 25° on X over 0.2 s with ease-in-back, then back to 0 over 0.4 s with
        // ease-out-back. Both tweens are tied to this gameObject.
        LeanTween.value(gameObject, (Vector3 r) => { DefeatFrame.transform.eulerAngles = r; }, Vector3.zero, new Vector3(25, 0, 0), 0.2f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
        {
            LeanTween.value(gameObject, (Vector3 r) => { DefeatFrame.transform.eulerAngles = r; }, new Vector3(25, 0, 0), new Vector3(0, 0, 0), 0.4f).setEase(LeanTweenType.easeOutBack);
        });

        BFAudioManager.PlaySound("ui_defeat");
    }

    private void StartVictoryFX()
    {
        for (var i = 0; i < VictoryFX.Count; i++)
        {
            VictoryFX[i].SetActive(true);
        }
    }

    public void PlayOut()
    {
        if (_battleData.Victorious)
        {
            VictoryFrameSlam.Hide();
        }
        else
        {
            PlayOutDefeat();
        }
    }

    private void PlayOutDefeat()
    {
        // Sets the hide target 500 units below and the length to 0.3 s before Hide, so the frame
        // drops out quickly.
        DefeatFrame.HidePos = new Vector3(0, -500, 0);
        DefeatFrame.Length = 0.3f;
        DefeatFrame.Hide(null, -1);
    }
}
