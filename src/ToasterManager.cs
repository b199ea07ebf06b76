using UnityEngine;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;

// Handles all individual toasters, allowing us to queue up messages
// These instances are sent through this manager to make options for toasters nicer
public class ToasterManager
{
    // Nice little reference to our Sim for passing around
    private RTSSimulation _sim;

    // Our list of toasters
    private List<ToasterMessage.MessageData> _toasters = new List<ToasterMessage.MessageData>();

    // Push a new toaster message into the fray
    public void PushToaster(ToasterMessage.MessageData messageData)
    {
        // Check if we already have a quest progress message
        bool found = false;
        // Only quest messages are deduplicated; others always queue, even if identical.
        if (messageData.QuestInstance != null)
        {
            for (int i = 0; i < _toasters.Count; i++)
            {
                var td = _toasters[i];
                // A newer message for the same quest replaces the queued one in place, keeping its
                // queue position.
                if (td.QuestId.IsNotNull && td.QuestId == messageData.QuestId)
                {
                    _toasters[i] = messageData;
                    found = true;
                    break;
                }
            }
        }

        if (!found)
        {
            _toasters.Add(messageData);
        }

        // Take the first in the list and start it if needed
        if (_toasters.Count == 1)
        {
            // Only the first message into an empty queue schedules Next; later ones wait for
            // Finished. Next does not retry if blocked, so a blocked head stays until another
            // Finished or push.
            LeanTween.delayedCall(0.2f, Next);
        }
    }

    // Bring out next toaster
    public void Next()
    {
        var uiManager = UIManager.Instance;
        // Blocked while a toast is showing, during loading, or under chest/upgrade dialogs unless
        // the message allows it.
        if (_toasters.Count == 0 || uiManager.Toaster.Animating || uiManager.LoadingScreen.Showing ||
            (!_toasters[0].AllowInChestRewardDialog && (uiManager.IsDialogOnStack<ChestRewardDialog>() || uiManager.IsDialogOnStack<ChestOpenDialog>() || uiManager.IsDialogOnStack<CardUpgradeDialog>())))
        {
            return;
        } 

        uiManager.Toaster.Setup(_toasters[0]);
        // Removed only after Setup, so the shown message is no longer in the queue.
        _toasters.RemoveAt(0);
    }

    // Toaster is finished, either tween is destroyed or interrupted
    public void Finished()
    {
        if (_toasters.Count == 0)
        {
            return;
        }

        // Next re-checks the empty queue itself; this early return only skips the call.
        Next();
    }

    // Clear our list of toaster messages, this happens when you change dialogs
    public void Clear()
    {
        _toasters.Clear();
        // Also hides the toast currently on screen, which calls back into Finished.
        UIManager.Instance.Toaster.SetOut();
    }
}
