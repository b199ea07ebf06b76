using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine;

/// <summary>
/// The client's driver: every screen sends its town commands through it, and it tells the
/// screens what ran.
/// </summary>
public class UxManager : MonoBehaviour
{
    /// <summary>
    /// Raised after a town command sent through ProcessBuilderCommand has run.
    /// </summary>
    public event Action<BuilderUserCommand> OnUXBuilderCommand;

    /// <summary>
    /// Runs a player's command on the town at the town's time. A command whose requirements or
    /// costs fail is refused and changes nothing; the refusal and its messages go to the log.
    /// </summary>
    public void ProcessBuilderCommand(BuilderUserCommand command)
    {
        RTSBuilderSim builderSim = Anvil.BuilderSim;
        if (builderSim == null)
        {
            Debug.LogError(string.Format("{0} refused: no town is loaded", command.GetType().Name));
            return;
        }

        if (!builderSim.ProcessCommand(command))
        {
            BuilderUserCommand.EvalResult evaluation = command.EvaluateExecute(builderSim);
            Debug.LogWarning(string.Format("{0} refused: {1}", command.GetType().Name, evaluation.GetJoinedErrorMessages("; ", "cannot run now")));
            return;
        }

        if (OnUXBuilderCommand != null)
        {
            OnUXBuilderCommand(command);
        }
    }
}
