/*
 * Slide-out chat panel that lists either the global or the guild chat stream, sends typed
 * messages, and lifts its message list above the on-screen keyboard. Start installs the scroll
 * panel's row callback and calls Setup. Setup subscribes to ChatUpdated UX events and, once the
 * panel has a positive width, places the slider and records the list's rest position. Refresh
 * picks the chat manager for the current mode and repopulates the scroll panel, but only while the
 * dialog is showing. _currentMessages records which message timestamps have already been drawn, so
 * only newly seen rows animate. LateUpdate polls the keyboard height every frame and shifts the
 * list by the amount the keyboard overlaps it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using EVVONEX.Anvil;
using EVVONEX.Server;
using EVVONEX.Session;

public class ChatDialog : MonoBehaviour
{
    // components
    public RectTransform DialogRectTransform;
    public RectTransform PanelRectTransform;
    public BFSlider Slider;
    public BFScrollPanel ChatScrollPanel;
    public TMPro.TextMeshProUGUI EmptyChatLabel;
    public TMPro.TMP_InputField Input;
    public BFButton JoinGuildButton;
    public BFButton SendChatButton;
    public List<RectTransform> SafeAreaTransforms;
    public CanvasGroup MasterChatAreaGroup;
    public GameObject OpenPanelTab;
    public GameObject OpenPanelButton;
    // State
    public enum Mode
    {
        Global,
        Guild
    }
    SafeAreaController _areaController;
    private bool _showing;
    Mode _mode;
    bool _setup;
    /// <summary>
    /// Keyed by message timestamp, with the row index where it was first drawn. A key that is
    /// present means the row has already animated, so two messages sharing a timestamp animate only
    /// once.
    /// </summary>
    private Dictionary<long, int> _currentMessages = new Dictionary<long, int>();
    private RTSBaseModeUX.UXEventHandler _uxListener;

    void Start()
    {
        // Called by the scroll panel for each row it lays out. The index i points into the list
        // passed to SetupObjects in Refresh, so the manager chosen here by _mode has to match the
        // one Refresh chose.
        ChatScrollPanel.SetupObjectFunction = (int i, Transform t) =>
            {
                var item = t.GetComponent<ChatItem>();
                if (item != null)
                {
                    var chat = ChatManagerUX.Instance;
                    if (_mode == Mode.Guild)
                    {
                        chat = GuildManagerUX.Instance.GuildChatManagerInstance;
                    }
                    var data = chat._messageList[i];
                    // Rows recycled while scrolling, or redrawn by a later Refresh, find their
                    // timestamp already recorded and skip the entry animation.
                    bool animate = !_currentMessages.ContainsKey(data.timestamp);
                    item.Setup(data, animate);
                    if (animate)
                        _currentMessages.Add(data.timestamp, i);
                }

            };
        Setup();

        // The safe-area controller is added at runtime only when transforms are listed, and it
        // applies the UIManager's current safe area once here.
        if (SafeAreaTransforms != null && SafeAreaTransforms.Count > 0)
        {
            _areaController = gameObject.AddComponent<SafeAreaController>();
            _areaController.safeAreaList = SafeAreaTransforms;
            _areaController.UpdateSafeArea(UIManager.Instance.ScreenSafeArea, UIManager.Instance.ScreenDimensions);
        }
    }

    public void ClickGuild()
    {
        _mode = Mode.Guild;
        // Clearing the record makes every message of the newly chosen channel animate on the next
        // draw.
        _currentMessages.Clear();
        Refresh();
    }
    
    public void ClickGlobal()
    {
        _mode = Mode.Global;
        _currentMessages.Clear();
        Refresh();
    }

    /// <summary>
    /// If a SocialDialog is already on the stack, its guild search is opened. Otherwise a new one
    /// is pushed on the guild portal tab. The chat panel is hidden in both cases.
    /// </summary>
    public void ClickJoinGuild()
    {
        if(UIManager.Instance.IsDialogOnStack<SocialDialog>())
        {
            var socialDialog = UIManager.Instance.GetTopDialog<SocialDialog>();
            if(socialDialog != null)
            {
                socialDialog.OnGuildSearchClicked();
            }
        } 
        else
        {
            SocialDialog.SetupState state = new SocialDialog.SetupState();
            state.Tab = SocialDialog.Tab.GuildPortal;
            UIManager.Instance.PushDialog<SocialDialog>(state);
        }
        
        Hide();
    }
    
    public void Setup()
    {
        if(_setup)
        {
            return;
        }

        // The listener is subscribed before the width check, and only once, so a later Setup call
        // after a zero width does not subscribe again.
        if (_uxListener == null)
        {
            _uxListener = (RTSBaseModeUX.RTSUXEvent e) =>
            {
                if (e.Type == RTSBaseModeUX.RTSUXEventType.ChatUpdated)
                    Refresh();
            };
            Anvil.ActiveUX.OnUxEvent += _uxListener;
        }
        // The width can be zero before layout has run. Returning without setting _setup lets a
        // later Setup call, such as the one in OnShowClicked, finish the work.
        if(PanelRectTransform.rect.width <= 0)
        {
            return;
        }
        Slider.ShowPos = Vector3.zero;
        // The hidden position is one panel width to the left, so the panel slides fully past its
        // own edge.
        Slider.HidePos = new Vector3(-PanelRectTransform.rect.width, Slider.ShowPos.y);
        Slider.SetInitialPosition();
        ShowOpenPanelButton();

        // These rest positions are captured once, and LateUpdate offsets the list from them.
        panelAnchoredPos = ChatScrollPanel.transform.GetComponent<RectTransform>().anchoredPosition;
        originalPanelPos = ChatScrollPanel.transform.GetComponent<RectTransform>().position;
        _setup = true;

    }

    /// <summary>
    /// Activates the input's parent and scales the input to zero so it is not seen. It then sends
    /// the input a synthetic click so it takes focus and the keyboard can open.
    /// </summary>
    public void OpenTapChat()
    {
        Input.transform.parent.gameObject.SetActive(true);
        Input.transform.localScale = Vector3.zero;
        Input.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
    }

    private Vector2 panelAnchoredPos;
    Vector3 originalPanelPos;
    float currentKeyboardHeightRatio;

    /// <summary>
    /// A change in the keyboard ratio moves the list. When the ratio is steady and the input has
    /// lost focus, the ratio is reset to zero and the list snaps back to its rest position.
    /// </summary>
    public void LateUpdate()
    {
        var keyboardHeightRatio = GetKeyboardHeightRatio();
        RectTransform chatPanelRect = ChatScrollPanel.transform.GetComponent<RectTransform>();
        if (currentKeyboardHeightRatio != keyboardHeightRatio)
        {
            currentKeyboardHeightRatio = keyboardHeightRatio;

            // This is the keyboard height in world units minus the panel's bottom edge, converted
            // to the parent's local units. For example, a dialog 1000 high at scale 1 with ratio
            // 0.4 and a panel centred at y=300 with height 200 gives 400 - (300 - 100) = 200.
            var offset = (((RectTransform)transform).rect.height * transform.lossyScale.y * currentKeyboardHeightRatio - (originalPanelPos.y - (chatPanelRect.rect.height * chatPanelRect.lossyScale.y / 2))) / chatPanelRect.parent.lossyScale.y;
            // A negative offset means the keyboard does not reach the list, so the list is never
            // pushed below its rest position.
            if (offset < 0)
                offset = 0;

            chatPanelRect.anchoredPosition = new Vector2(panelAnchoredPos.x, panelAnchoredPos.y + offset);
        }
        else if (!Input.isFocused)
        {
            currentKeyboardHeightRatio = 0;

            if (chatPanelRect.anchoredPosition.y != panelAnchoredPos.y)
            {
                chatPanelRect.anchoredPosition = new Vector2(panelAnchoredPos.x, panelAnchoredPos.y);
            }
        }
    }

    /// <summary>
    /// Returns the fraction of screen height covered by the keyboard. In the editor a focused input
    /// simulates 0.4. Elsewhere it compares the Android view's visible display frame with
    /// Screen.height. For example, a 2000-pixel screen with 1200 visible gives 0.4, which is
    /// returned as 0.45.
    /// </summary>
    private float GetKeyboardHeightRatio()
    {
        if (UnityEngine.Application.isEditor)
        {
            if (Input.isFocused)
                return 0.4f;
            else
                return 0;
        }
        else
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject unityPlayerView = currentActivity.Get<AndroidJavaObject>("mUnityPlayer");
                AndroidJavaObject unityPlayerUpper = unityPlayerView.Call<AndroidJavaObject>("getView");

                using (AndroidJavaObject rect = new AndroidJavaObject("android.graphics.Rect", new object[0]))
                {
                    unityPlayerUpper.Call("getWindowVisibleDisplayFrame", new object[] { rect });
                    float heightRatio = (float)(UnityEngine.Screen.height - rect.Call<int>("height", new object[0])) / (float)UnityEngine.Screen.height;

                    // On some android OEM, the visibleFrame height seems to be mis-calculated to be a little bit bigger than actual height
                    // so we add a little extra just to be safe
                    if (heightRatio > 0)
                        return heightRatio + 0.05f;
                    else
                        return heightRatio;
                }
            }
        }
    }

    /// <summary>
    /// Setup runs first because an earlier call may have returned on a zero width.
    /// </summary>
    public void OnShowClicked()
    {
        Setup();
        if(_showing)
        {
            Hide();
        } else
        {
            Show();
        }
    }

    public void Show()
    {
        // Moving the dialog to the last sibling draws it above its siblings.
        DialogRectTransform.transform.SetAsLastSibling();
        Slider.Show();
        ShowOpenPanelTab();
        
        // The fade runs for Slider.Length, so the alpha change lasts as long as the slide.
        LeanTween.value(this.gameObject, (float a) => 
        {
            MasterChatAreaGroup.alpha = a;    
        }, MasterChatAreaGroup.alpha, 1, Slider.Length);
        
        // _showing is set before Refresh because Refresh does nothing while the dialog is hidden.
        _showing = true;
        Refresh();

        BFAudioManager.PlaySound("ui_slide_in");
    }
    public void Hide()
    {
        Slider.Hide();
        ShowOpenPanelButton();

        LeanTween.value(this.gameObject, (float a) => 
        {
            MasterChatAreaGroup.alpha = a;    
        }, MasterChatAreaGroup.alpha, 0, Slider.Length);

        _showing = false;

        BFAudioManager.PlaySound("ui_slide_out");
    }

    void Refresh()
    {
        if (_showing == false)
        {
            return;
        }
        ChatManagerUX chat = GuildManagerUX.Instance.GuildChatManagerInstance;
        if (_mode == Mode.Global)
        {
            chat = ChatManagerUX.Instance;
            Input.interactable = true;
            JoinGuildButton.gameObject.SetActive(false);
            SendChatButton.gameObject.SetActive(true);
        }
        else
        {
            // In guild mode the join button shows only when there is no guild. Typing is allowed
            // only when both a guild and its chat manager exist.
            JoinGuildButton.gameObject.SetActive(GuildManagerUX.Instance.CurrentGuild == null);
            SendChatButton.gameObject.SetActive(GuildManagerUX.Instance.CurrentGuild != null);
            Input.interactable = GuildManagerUX.Instance.CurrentGuild != null && GuildManagerUX.Instance.GuildChatManagerInstance != null;
        }

        // The fetching text is used whenever a channel is reachable. The join prompt is used only
        // in guild mode without a guild.
        string labelText = string.Empty;
        if(_mode == Mode.Global || GuildManagerUX.Instance.CurrentGuild != null)
        {
            labelText = "Fetching Chat!";
        }
        else
        {
            labelText = "Join a Guild<br><size=15>To access chat & take place in Guild Events!</size>";
        }

        EmptyChatLabel.SetText(RTSData.LocString(labelText));

        // A null manager gives an empty list, so the panel is cleared. Otherwise the panel scrolls
        // to the last index to show the newest message.
        ChatScrollPanel.SetupObjects(chat != null ? chat._messageList : new List<ChatMessage>());
        if (chat != null && chat._messageList.Count > 0)
            ChatScrollPanel.ScrollToIndex(chat._messageList.Count - 1);
    }

    void OnDestroy()
    {
        if(_uxListener != null)
        {
            Anvil.ActiveUX.OnUxEvent -= _uxListener;
        }
    }

    /// <summary>
    /// Empty input does nothing. Non-empty input is always cleared, but a message is sent only when
    /// the session has an ID.
    /// </summary>
    public void SendChatMessage()
    {
        if (!Input.text.Equals(string.Empty))
        {
            if (Anvil.Session != null && Anvil.Session.SessionID != null)
            {
                ChatManagerUX chat = GuildManagerUX.Instance.GuildChatManagerInstance;

                if (_mode == Mode.Global)
                {
                    chat = ChatManagerUX.Instance;
                }

                chat.SendChatMessage(Anvil.BuilderSim.Player.Name, Input.text, "english");
                // Refreshing right after sending redraws the panel from the manager's current
                // list.
                Refresh();
            }
            Input.text = string.Empty;
        }
    }

    void ShowOpenPanelTab()
    {
        OpenPanelTab.SetActive(true);
        OpenPanelButton.SetActive(false);
    }
    void ShowOpenPanelButton()
    {
        OpenPanelTab.SetActive(false);
        OpenPanelButton.SetActive(true);
    }
}
