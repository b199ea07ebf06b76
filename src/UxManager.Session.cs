using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Session;

public partial class UxManager
{
    /// <summary>
    /// Runs the command as ProcessBuilderCommand(command) does, and calls back with the results:
    /// the town's own at once without a server, else the server's answer added to them. A
    /// server-first command the town's check passes runs on the town when the server has
    /// answered, with the data it sent; one it refuses is refused there and not sent.
    /// </summary>
    public void ProcessBuilderCommand(BuilderUserCommand command, Action<RTSSession.ProcessResults> callback)
    {
        RTSSession session = LoggedInSession;
        if (session != null && command.IsServerFirst && command.EvaluateExecute(Anvil.BuilderSim).Passed)
        {
            session.SendCommand(command, null, answer => RunAnswered(command, answer, callback));
            return;
        }

        BuilderUserCommand.EvalResult evaluation;
        bool processed = RunBuilderCommand(command, out evaluation);
        if (processed && session != null)
        {
            session.SendCommand(command, evaluation, callback);
            return;
        }

        if (callback != null)
        {
            RTSSession.ProcessResults results = new RTSSession.ProcessResults(evaluation);
            results.SimProcessed = processed;
            callback(results);
        }
    }

    /// <summary>
    /// Every frame while logged in: the global chat and the guild's (GuildManagerUX.Update) poll
    /// their channels when due, and once the town's time passes NextTimeUpdateSocialFetch the
    /// guild membership and the social lists are fetched again.
    /// </summary>
    private void Update()
    {
        if (LoggedInSession != null && Anvil.BuilderSim != null)
        {
            ChatManagerUX.Instance.Update();
            GuildManagerUX.Instance.Update();
            if (Anvil.BuilderSim.Now > NextTimeUpdateSocialFetch)
            {
                GuildManagerUX.Instance.RefreshGuildMembership();
            }
        }
    }

    /// <summary>
    /// The session once it has logged in, else null.
    /// </summary>
    private static RTSSession LoggedInSession
    {
        get
        {
            RTSSession session = Anvil.Session;
            return session != null && session.SessionID != null ? session : null;
        }
    }

    partial void SendServerFirst(BuilderUserCommand command, ref bool sent)
    {
        RTSSession session = LoggedInSession;
        if (session != null && command.IsServerFirst && command.EvaluateExecute(Anvil.BuilderSim).Passed)
        {
            session.SendCommand(command, null, answer => RunAnswered(command, answer, null));
            sent = true;
        }
    }

    partial void SendToServer(BuilderUserCommand command, BuilderUserCommand.EvalResult evaluation)
    {
        RTSSession session = LoggedInSession;
        if (session != null)
        {
            session.SendCommand(command, evaluation, null);
        }
    }

    /// <summary>
    /// Runs a server-first command once the server has answered (refused: not run) and calls
    /// back with the town's results and the server's.
    /// </summary>
    private void RunAnswered(BuilderUserCommand command, RTSSession.ProcessResults answer, Action<RTSSession.ProcessResults> callback)
    {
        BuilderUserCommand.EvalResult evaluation = new BuilderUserCommand.EvalResult();
        bool processed = answer.ErrorCode == null && RunBuilderCommand(command, out evaluation);
        if (callback != null)
        {
            RTSSession.ProcessResults results = new RTSSession.ProcessResults(evaluation);
            results.SimProcessed = processed;
            results.ErrorCode = answer.ErrorCode;
            results.Data = answer.Data;
            callback(results);
        }
    }
}
