using System;
using System.Collections;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Session;
using EVVONEX.UX.RTS;
using UnityEngine;

public partial class UxManager
{
    /// <summary>
    /// Run once the town is shown again after a battle (the screen that started the battle sets
    /// it to lead back to itself); cleared when it runs.
    /// </summary>
    public Action ReturnAction;

    /// <summary>
    /// True while the town is being entered from a battle's results.
    /// </summary>
    public bool ReturningFromBattle;

    /// <summary>
    /// While an opponent is scouted: the command that starts the scouted battle. Null in a
    /// battle that runs.
    /// </summary>
    public BuilderUserCommand StartBattleCmd { get; private set; }

    private RTSBattleModeUX mBattleMode;
    private RTSBaseModeUX mBuilderModeUX;
    private RTSBattleSim mEmulatedBattleSim;

    /// <summary>
    /// A battle against the player's own town that is never run, so the town's buildings can be
    /// read with their battle values (stats, buffs). Built on first use.
    /// </summary>
    public RTSBattleSim EmulatedBattleSim
    {
        get
        {
            if (mEmulatedBattleSim == null)
            {
                RefreshBattleSimEmulation();
            }

            return mEmulatedBattleSim;
        }
    }

    /// <summary>
    /// Builds the emulated battle again from the town as it is now (none without a town).
    /// </summary>
    public void RefreshBattleSimEmulation()
    {
        RTSBuilderSim builderSim = Anvil.BuilderSim;
        if (builderSim == null)
        {
            mEmulatedBattleSim = null;
            return;
        }

        GeneratedBattle self = GeneratedBattle.CreatePvp(builderSim, null, OpponentBuilderData.CreateFromSim(builderSim), builderSim.Army);
        self.IsSelfBattle = true;
        self.ForBuilderInspectionOnly = true;

        // The emulation is never stepped, so nothing draws on its random stream: any seed does.
        mEmulatedBattleSim = new RTSBattleSim(self, 0L, true);
    }

    /// <summary>
    /// Shows a generated battle. Scouting, the opponent's town is looked at first and the battle
    /// runs when StartBattleCmd is sent (StartBattleCommand); else it runs at once. fadeIn goes
    /// to the battle overlay.
    /// </summary>
    public void StartBattle(GeneratedBattle battle, bool scouting = true, bool fadeIn = true)
    {
        RTSBuilderSim builderSim = Anvil.BuilderSim;
        if (battle == null || builderSim == null)
        {
            Debug.LogWarning("StartBattle: no battle or no town");
            return;
        }

        // The town holds the battle it fights next; its end is applied to the town from there.
        if (builderSim.GeneratedBattle != battle)
        {
            builderSim.StartPvpBattle(battle);
        }

        StartBattleCmd = scouting ? new StartScoutedBattleCommand() : null;
        EnterBattle(battle, fadeIn);
    }

    /// <summary>
    /// Sends a command that starts a battle (a scouted one, or one the command generates) to the
    /// town; when it has run, the town's battle runs (the one already shown goes on) and
    /// callback is called.
    /// </summary>
    public void StartBattleCommand(BuilderUserCommand command, Action callback)
    {
        ProcessBuilderCommand(command, results =>
        {
            GeneratedBattle battle = Anvil.BuilderSim != null ? Anvil.BuilderSim.GeneratedBattle : null;
            if (!results.SimProcessed || battle == null)
            {
                Debug.LogWarning(string.Format("{0} did not start a battle", command.GetType().Name));
                return;
            }

            StartBattleCmd = null;
            if (mBattleMode == null || mBattleMode.mBattleSim.GeneratedBattle != battle)
            {
                EnterBattle(battle, true);
            }

            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// Leaves the battle for the town: a fought battle not yet applied to the town is applied
    /// (applyResults), a scouted one never started is dropped from the town, the battle's view
    /// goes, the town's overlay comes back and ReturnAction runs. fromBattle marks the return as
    /// coming from a battle's results.
    /// </summary>
    public void ReturnToBuilderAfterBattle(bool fromBattle = true, bool applyResults = true)
    {
        if (applyResults && Anvil.BattleSim != null)
        {
            ApplyBattleToTown(Anvil.BattleSim);
        }

        if (StartBattleCmd != null && Anvil.BuilderSim != null)
        {
            Anvil.BuilderSim.EndBattle(null, null);
        }

        LeaveBattle();
        StartBattleCmd = null;
        ReturningFromBattle = fromBattle;
        Anvil.ActiveUX = mBuilderModeUX;

        UIManager.Instance.PushDialog<BuilderOverlay>(new BuilderOverlay.SetupState { mBaseMode = mBuilderModeUX }, overlay =>
        {
            Action returnAction = ReturnAction;
            ReturnAction = null;
            if (returnAction != null)
            {
                returnAction();
            }
        });
    }

    /// <summary>
    /// Brings a fought battle that has ended home to the town (loot, rewards, experience,
    /// progress, its attack record) once: nothing for a scouting look, a replay, or a battle the
    /// town no longer holds. A battle on the PvP opponent found for the town uses it up
    /// (ConsumePVPOpponentCommand), so it isn't offered again. The battle's replay goes to the
    /// server under its record's key.
    /// </summary>
    public void ApplyBattleToTown(RTSBattleSim battleSim)
    {
        RTSBuilderSim builderSim = Anvil.BuilderSim;
        if (battleSim.IsReplay || !battleSim.SimEndReached || StartBattleCmd != null
            || builderSim == null || builderSim.GeneratedBattle != battleSim.GeneratedBattle)
        {
            return;
        }

        long lastRecord = builderSim.AttackRecordManager.LastRecordCreated;
        if (!ProcessBuilderCommand(new EndBattleCommand(battleSim.Summary, battleSim.ClaimedLootIds)))
        {
            return;
        }

        if (builderSim.PopulatedPVPNode != null && builderSim.PopulatedPVPNode.OpponentBFID == battleSim.GeneratedBattle.OpponentData.User.BFID)
        {
            ProcessBuilderCommand(new ConsumePVPOpponentCommand());
        }

        AttackRecord record = builderSim.AttackRecordManager.GetRecord(builderSim.AttackRecordManager.LastRecordCreated);
        if (record != null && record.RecordId != lastRecord && Anvil.BattleReplay != null && Anvil.Session != null)
        {
            Anvil.Session.UploadReplay(record, Anvil.BattleReplay, res => record.HasReplay = !res.IsError);
        }
    }

    /// <summary>
    /// Builds the battle sim (recording it, see CreateRecordedBattleSim) and shows it.
    /// </summary>
    private void EnterBattle(GeneratedBattle battle, bool fadeIn)
    {
        EnterBattle(CreateRecordedBattleSim(battle), fadeIn);
    }

    /// <summary>
    /// Builds the battle sim's view, makes them the active ones, shows the battle overlay
    /// and runs the battle once a frame while it is shown.
    /// </summary>
    private void EnterBattle(RTSBattleSim battleSim, bool fadeIn)
    {
        if (!(Anvil.ActiveUX is RTSBattleModeUX))
        {
            mBuilderModeUX = Anvil.ActiveUX;
        }

        LeaveBattle();

        GameObject terrain = new GameObject("BattleTerrain");
        terrain.SetActive(false);

        mBattleMode = new RTSBattleModeUX(battleSim, terrain.AddComponent<BuilderTerrain>());
        Anvil.BattleSim = battleSim;
        Anvil.ActiveUX = mBattleMode;

        UIManager.Instance.PushDialog<BattleOverlay>(new BattleOverlay.SetupState { mBaseMode = mBattleMode, FadeIn = fadeIn });
        StartCoroutine(RunBattle(mBattleMode));
    }

    /// <summary>
    /// Advances a battle's view (and through it the sim) every frame while it is the active one
    /// (a replay only while it plays).
    /// </summary>
    private IEnumerator RunBattle(RTSBattleModeUX battleMode)
    {
        while (Anvil.ActiveUX == battleMode)
        {
            if (!IsReplayHeld(battleMode.mBattleSim))
            {
                battleMode.Update(Time.deltaTime);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Drops the battle shown (its overlay, view objects and terrain), if any.
    /// </summary>
    private void LeaveBattle()
    {
        if (mBattleMode == null)
        {
            return;
        }

        if (UIManager.Instance.IsDialogOnStack<BattleOverlay>())
        {
            UIManager.Instance.PopDialog<BattleOverlay>();
        }

        mBattleMode.CleanUp();
        if (mBattleMode.TerrainVisual != null)
        {
            Destroy(mBattleMode.TerrainVisual.gameObject);
        }

        if (Anvil.ActiveUX == mBattleMode)
        {
            Anvil.ActiveUX = null;
        }

        mBattleMode = null;
        Anvil.BattleSim = null;
    }
}
