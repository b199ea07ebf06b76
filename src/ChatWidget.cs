/*
 * Watches the global and guild chat lists for messages newer than the last one handled and shows
 * them as toasts, with at most two on screen at once. Setup subscribes to ChatUpdated events. Each
 * Refresh re-reads both managers and queues any newer messages. The first pass that finds
 * lastTimestamp at zero or below only records a baseline and returns, so messages already present
 * are not toasted. ShowNextChat takes toasters from the front of ChatToasters and rotates each one
 * to the back. Timed callbacks then show the rest of the queue in a chain, which ends when the
 * queue is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using EVVONEX.UX.RTS;
using EVVONEX.Anvil;

public class ChatWidget : MonoBehaviour
{
    public List<ChatToaster> ChatToasters;
    private RTSBaseModeUX.UXEventHandler _uxListener;
    /// <summary>
    /// Timestamp of the newest message already handled; zero or below means no baseline has been
    /// set yet.
    /// </summary>
    private long lastTimestamp = 0;
    private ChatManagerUX _globalChat;
    private ChatManagerUX _guildChat;
    private List<ChatMessage> _globalChatList;
    private List<ChatMessage> _guildChatList;
    /// <summary>
    /// Pending messages in arrival order. Within one refresh, global messages are queued before
    /// guild messages.
    /// </summary>
    private List<ChatMessage> _chatQueue = new List<ChatMessage>();
    /// <summary>
    /// Number of toasts shown but not yet faded out.
    /// </summary>
    private int _activeToasters;

    public void Setup()
    {
        _uxListener = (RTSBaseModeUX.RTSUXEvent e) =>
        {
            if (e.Type == RTSBaseModeUX.RTSUXEventType.ChatUpdated)
                Refresh();
        };
        Anvil.ActiveUX.OnUxEvent += _uxListener;
        SetupChatManagersAndSetInitialTimestamp();
    }

    /// <summary>
    /// Returns true only on a pass that sets the baseline, and Refresh then skips queuing. With
    /// global last at 500 and guild last at 700, the baseline becomes 700. If both lists are empty,
    /// the baseline stays 0 and the next pass is a baseline pass again.
    /// </summary>
    public bool SetupChatManagersAndSetInitialTimestamp()
    {
        _globalChat = ChatManagerUX.Instance;
        _globalChatList = _globalChat != null ? _globalChat._messageList : new List<ChatMessage>();
        _guildChat = GuildManagerUX.Instance.GuildChatManagerInstance;
        _guildChatList = _guildChat != null ? _guildChat._messageList : new List<ChatMessage>();
        if(lastTimestamp <= 0)
        {
            if(_globalChatList.Count > 0)
            {
                lastTimestamp = _globalChatList[_globalChatList.Count - 1].timestamp;
            }
            if(_guildChatList.Count > 0 && _guildChatList[_guildChatList.Count - 1].timestamp > lastTimestamp)
            {
                lastTimestamp = _guildChatList[_guildChatList.Count - 1].timestamp;
            }
            return true;
        }
        return false;
    }

    void Refresh()
    {
        if(SetupChatManagersAndSetInitialTimestamp())
        {
            return;
        }
        // lastTimestamp is not advanced on this path. Messages that arrive before the FTUE
        // completes are therefore queued on the first refresh after it does.
        if(Anvil.BuilderSim.QuestManager.IsFTUEComplete == false)
        {
            return;
        }
        if (_globalChatList.Count > 0 || _guildChatList.Count > 0)
        {
            for (int i = 0; i < _globalChatList.Count; i++)
            {
                if (_globalChatList[i].timestamp > lastTimestamp)
                {
                    _chatQueue.Add(_globalChatList[i]);
                }
            }

            for (int i = 0; i < _guildChatList.Count; i++)
            {
                if (_guildChatList[i].timestamp > lastTimestamp)
                {
                    _chatQueue.Add(_guildChatList[i]);
                }
            }

            // Advances to the newer of the two list ends, so each message is queued once.
            if (_globalChatList.Count > 0)
            {
                lastTimestamp = _globalChatList[_globalChatList.Count - 1].timestamp;
            }

            if(_guildChatList.Count > 0 
                && _guildChatList[_guildChatList.Count - 1].timestamp > lastTimestamp)
            {
                lastTimestamp = _guildChatList[_guildChatList.Count - 1].timestamp;
            }

            // A new chain starts only when no toast is active; a running chain pulls the rest of
            // the queue itself.
            if (_chatQueue.Count > 0 && _activeToasters == 0)
            {
                ShowNextChat();
            }
        }
    }

    /// <summary>
    /// Requires a non-empty queue and at least one toaster. After 2 seconds, if more messages wait,
    /// the toast shifts up, the next one starts if fewer than two are active, and the shifted toast
    /// fades 1 second later. Otherwise the toast just fades. With three queued messages, A shows at
    /// 0, B at 2 as A fades at 3, and C at 4 as B fades at 5.
    /// </summary>
    public void ShowNextChat()
    {
        ChatToaster toaster = ChatToasters[0];
        toaster.Setup(_chatQueue[0]);
        ChatToasters.RemoveAt(0);
        ChatToasters.Add(toaster);
        _chatQueue.RemoveAt(0);
        _activeToasters++;

        LeanTween.delayedCall(2f, () =>
        {
            // These checks use Unity's null test, so a toaster destroyed during the delay is
            // skipped.
            if (toaster == null 
                || toaster.transform == null 
                || toaster.gameObject == null)
            {
                return;
            }
            if (_chatQueue.Count > 0)
            {
                toaster.ShiftUp();

                if(_activeToasters < 2)
                {
                    ShowNextChat();
                }

                LeanTween.delayedCall(1f, () =>
                {
                    if (toaster == null
                        || toaster.transform == null
                        || toaster.gameObject == null)
                    {
                        return;
                    }
                    toaster.FadeOut();
                    _activeToasters--;
                });
            }
            else
            {
                toaster.FadeOut();
                _activeToasters--;
            }
        });
    }

    void OnDestroy()
    {
        // ActiveUX is checked as well, since it may already be gone when the widget is destroyed.
        if(_uxListener != null && Anvil.ActiveUX != null)
        {
            Anvil.ActiveUX.OnUxEvent -= _uxListener;
        }
    }
}
