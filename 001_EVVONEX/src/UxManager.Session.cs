using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Session;

public partial class UxManager
{
    /// <summary>
    /// Runs the command on the town as ProcessBuilderCommand(command) does; once it ran and the
    /// session is logged in, it goes to the server, whose answer completes the results the
    /// callback gets. Otherwise the callback gets the town's own results at once.
    /// </summary>
    public void ProcessBuilderCommand(BuilderUserCommand command, Action<RTSSession.ProcessResults> callback)
    {
        BuilderUserCommand.EvalResult evaluation;
        bool processed = RunBuilderCommand(command, out evaluation);

        RTSSession session = Anvil.Session;
        if (processed && session != null && session.SessionID != null)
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
}
