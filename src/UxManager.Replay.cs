using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Session;
using UnityEngine;

public partial class UxManager
{
    /// <summary>
    /// Plays a recorded battle back: a battle sim rebuilt from the replay's starting state with
    /// the recording's seed (the film's start time), the film's commands queued at the game times
    /// they ran, shown through the battle mode as a battle is (the view sends no commands in a
    /// replay). watchAgain: the replay shown has ended and is played again from its end screen
    /// (Watch Again), which is closed first; the way back to the town set by the screen that
    /// first started it (ReturnAction) stays.
    /// </summary>
    public void StartBattleReplay(BattleSimReplay replay, string replayKey, bool watchAgain = false)
    {
        if (replay == null || !replay.IsValidForPlayback)
        {
            Debug.LogWarning(string.Format("StartBattleReplay: replay {0} can't be played", replayKey));
            UIManager.Instance.PopLoadScreen();
            return;
        }

        if (watchAgain)
        {
            ReplayFinishedDialog finished = UIManager.Instance.GetTopDialog<ReplayFinishedDialog>();
            if (finished != null)
            {
                UIManager.Instance.PopDialog(finished);
            }

            if (Anvil.BattleSim != null && Anvil.BattleSim.IsReplay && !Anvil.BattleSim.SimEndReached)
            {
                Anvil.BattleSim.IsQuittingReplay = true;
            }
        }

        RTSBattleSim battleSim = CreateBattleSim(replay.InitialState, replay.Film.StartTime, false);
        battleSim.IsReplay = true;
        battleSim.FilmReplayKey = replayKey;
        foreach (RTSSimCommand command in replay.Film.Commands)
        {
            battleSim.QueueCommand(command);
        }

        Anvil.BattleReplay = replay;
        StartBattleCmd = null;
        EnterBattle(battleSim, true);
    }

    /// <summary>
    /// Asks the server for a new PvP opponent (FindPVPOpponentCommand) and, when it answers,
    /// scouts the opponent it sent (the town's PvP node). Where it sent none, or without a
    /// server, a computer town at the player's opponent level is scouted instead. A town that
    /// refuses the search takes the load screen the caller pushed away and tells the player.
    /// </summary>
    public void GetPvpOpponent()
    {
        RTSBuilderSim builderSim = Anvil.BuilderSim;
        if (builderSim == null)
        {
            Debug.LogWarning("GetPvpOpponent: no town");
            UIManager.Instance.PopLoadScreen();
            return;
        }

        RTSPvpNodeData previousNode = builderSim.PopulatedPVPNode;
        ProcessBuilderCommand(new FindPVPOpponentCommand(), results =>
        {
            RTSBuilderSim sim = Anvil.BuilderSim;
            if (sim == null || (!results.SimProcessed && results.ErrorCode == null))
            {
                UIManager.Instance.PopLoadScreen(0.5f);
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RTSData.LocString("failed_finding_opponent"), RTSData.LocString("couldn't_find_valid_opponent"));
                return;
            }

            RTSPvpNodeData node = sim.PopulatedPVPNode;
            GeneratedBattle battle;
            if (results.SimProcessed && node != null && node != previousNode && node.BuilderData != null)
            {
                battle = GeneratedBattle.CreatePvp(sim, node, new OpponentBuilderData(node.BuilderData), sim.Army, 0);
            }
            else
            {
                int trophies = sim.GetResourceAmount(RTSResource.trophies).ToInt();
                OpponentBuilderData opponent = RTSBuilderSim.CreateFallbackOpponent(FallbackOpponentLevel(sim), trophies);
                battle = GeneratedBattle.CreatePvp(sim, null, opponent, sim.Army, 0);
            }

            if (UIManager.Instance.IsDialogOnStack<BuilderOverlay>())
            {
                UIManager.Instance.PopDialog<BuilderOverlay>();
            }

            StartBattle(battle);
        });
    }

    /// <summary>
    /// A new battle sim for a battle that runs, recorded from its first step: its film and
    /// starting state become the replay of the last battle (Anvil.BattleReplay). A sandbox
    /// battle (trying out one's own town) is not kept.
    /// </summary>
    private RTSBattleSim CreateRecordedBattleSim(GeneratedBattle battle)
    {
        RTSBattleSim battleSim = CreateBattleSim(battle, DateTime.UtcNow, RTSSession.SandboxMode);
        if (!battleSim.SandboxMode)
        {
            Anvil.BattleReplay = BattleSimReplay.Create(battleSim);
        }

        return battleSim;
    }

    /// <summary>
    /// A battle sim started at startTime: its random stream is seeded with the start time's
    /// ticks, and the summary (so a recording's film) keeps that time, so that a replay rebuilds
    /// the same battle from its film's StartTime.
    /// </summary>
    private static RTSBattleSim CreateBattleSim(GeneratedBattle battle, DateTime startTime, bool sandboxMode)
    {
        RTSBattleSim battleSim = new RTSBattleSim(battle, startTime.Ticks, sandboxMode);
        battleSim.Summary.StartTime = startTime;
        return battleSim;
    }

    /// <summary>
    /// True for a replay that isn't playing: not yet started by its overlay, or paused.
    /// </summary>
    private static bool IsReplayHeld(RTSBattleSim battleSim)
    {
        return battleSim.IsReplay && (!Anvil.IsReplaying || Anvil.ReplayIsPaused);
    }

    /// <summary>
    /// The level of the computer town scouted when the server sends no opponent: the player's
    /// opponent level once set, else the lowest level for the player's headquarters.
    /// </summary>
    private static int FallbackOpponentLevel(RTSBuilderSim builderSim)
    {
        if (builderSim.AutotownOpponentLevel >= 0)
        {
            return builderSim.AutotownOpponentLevel;
        }

        ProtoAutoTown start = ProtoAutoTown.GetStartingLevel(builderSim.GetTempleLevel());
        return start != null ? start.AutotownOpponentLevel : builderSim.AutotownOpponentLevel;
    }
}
