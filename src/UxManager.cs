using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine;

/// <summary>
/// The client's driver: every screen sends its town commands through it, and it tells the
/// screens what ran.
/// </summary>
public partial class UxManager : MonoBehaviour
{
    /// <summary>
    /// Raised after a town command sent through ProcessBuilderCommand has run.
    /// </summary>
    public event Action<BuilderUserCommand> OnUXBuilderCommand;

    /// <summary>
    /// When the social lists (guild, friends, mail) are next fetched from the server.
    /// </summary>
    public DateTime NextTimeUpdateSocialFetch;

    /// <summary>
    /// Runs a player's command on the town at the town's time. A command whose requirements or
    /// costs fail is refused and changes nothing; the refusal and its messages go to the log.
    /// With a server, a command that ran goes to it, and a server-first command the town's check
    /// passes goes to it first and runs when it answers. Returns whether the command ran now.
    /// </summary>
    public bool ProcessBuilderCommand(BuilderUserCommand command)
    {
        bool sentFirst = false;
        SendServerFirst(command, ref sentFirst);
        if (sentFirst)
        {
            return false;
        }

        BuilderUserCommand.EvalResult evaluation;
        if (!RunBuilderCommand(command, out evaluation))
        {
            return false;
        }

        SendToServer(command, evaluation);
        return true;
    }

    /// <summary>
    /// The session's half: sends a server-first command the town's check passes to the
    /// logged-in server (sent), to run when the server answers.
    /// </summary>
    partial void SendServerFirst(BuilderUserCommand command, ref bool sent);

    /// <summary>
    /// The session's half: sends a command that ran on the town to the logged-in server.
    /// </summary>
    partial void SendToServer(BuilderUserCommand command, BuilderUserCommand.EvalResult evaluation);

    /// <summary>
    /// Checks the command on the town (evaluation: its requirements, costs and messages), runs
    /// it when the check passes, and tells the listeners. Returns whether it ran.
    /// </summary>
    private bool RunBuilderCommand(BuilderUserCommand command, out BuilderUserCommand.EvalResult evaluation)
    {
        evaluation = new BuilderUserCommand.EvalResult();
        RTSBuilderSim builderSim = Anvil.BuilderSim;
        if (builderSim == null)
        {
            evaluation.ErrorMessages.Add("no town is loaded");
        }
        else
        {
            evaluation = command.EvaluateExecute(builderSim);
        }

        if (!evaluation.Passed || !builderSim.ProcessCommand(command))
        {
            Debug.LogWarning(string.Format("{0} refused: {1}", command.GetType().Name, evaluation.GetJoinedErrorMessages("; ", "cannot run now")));
            return false;
        }

        if (OnUXBuilderCommand != null)
        {
            OnUXBuilderCommand(command);
        }

        return true;
    }
}
