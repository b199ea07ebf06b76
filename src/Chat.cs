/*
 * Runs a slide-out chat panel with a global tab and a guild tab, each mirrored from a chat
 * manager's message list into its own container. Update runs every frame and compares the counters
 * ChatPopulated and GuildChatPopulated with the managers' lists, instantiating items for messages
 * not yet shown. These counters are the only record of what is displayed, so SendChatMessage and
 * ClearGuildChat change them together with the containers. Tab clicks swap colours, visible panels
 * and header text. DragIn moves the parent panel horizontally, clamped between positions computed
 * in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class Chat : MonoBehaviour
{
    /// <summary>
    /// Public, but overwritten in Start.
    /// </summary>
    public Vector3 PositionOpen;
    Vector3 PositionClosed;
    public bool Open = false;
    public Transform ChatContainer;
    public Transform GuildChatContainer;
    public GameObject GuildChatTab;
    public GameObject GlobalChatTab;
    public UnityEngine.UI.Image GuildTabButton;
    public UnityEngine.UI.Image GuildTabButtonIcon;
    public UnityEngine.UI.Image GlobalTabButton;
    public UnityEngine.UI.Image GlobalTabButtonIcon;
	public GameObject GlobalUnselected;
	public GameObject GuildUnselected;
    public Color UnselectedColor;
    public Color SelectedColor;
    public TMPro.TextMeshProUGUI Header;
    public GameObject ChatMessagePrefab;
    public UnityEngine.UI.InputField input;
    public bool PublicSelected = true;
    /// <summary>
    /// Number of items counted as shown in ChatContainer; Update adds messages from this list index
    /// onward.
    /// </summary>
    public int ChatPopulated = 0;
    public int GuildChatPopulated = 0;
    public Transform PanelToHide;
    public Transform SelectedArrow;

    // Use this for initialization
    void Start()
    {
        // Open x = -(grandparent width / 2) + (own width - parent width / 2). Example: widths
        // 1000, 300 and 400 give -500 + 100 = -400. Closed x = -500 - 200 = -700. Both keep the
        // parent's current y.
        PositionOpen = new Vector3(-((RectTransform)transform.parent.parent).rect.size.x/2 + (((RectTransform)this.gameObject.transform).rect.size.x - ((RectTransform)this.gameObject.transform.parent).rect.size.x / 2), this.gameObject.transform.parent.localPosition.y,0);
        PositionClosed = new Vector3(-((RectTransform)transform.parent.parent).rect.size.x / 2 - ((RectTransform)this.gameObject.transform.parent).rect.size.x / 2, this.gameObject.transform.parent.localPosition.y,0);
        Open = false;
	}

    // Update is called once per frame
    void Update()
    {
        // Snapshot of the counter, used to tell whether this frame added anything.
        int count = ChatPopulated;
        if (ChatManagerUX.Instance.newMessages || ChatPopulated < ChatManagerUX.Instance._messageList.Count)
        {
            // At 40 items, the container's first child is destroyed and the counter drops by one.
            // Only one item is removed per frame, however many are added.
            if (ChatPopulated == 40)
            {
				Destroy(ChatContainer.GetChild(0).gameObject);
				ChatPopulated--;
			}
			// Appends from the counter to the end of the list; for example, counter 38 and list
			// length 41 add indices 38, 39 and 40.
			while (ChatPopulated < ChatManagerUX.Instance._messageList.Count)
            {
				AddChatMessage(ChatManagerUX.Instance._messageList[ChatPopulated++], ChatContainer);
            }
            ChatManagerUX.Instance.newMessages = false;
            if (count != ChatPopulated)
            {
                // Deferred by one frame's delta time, and applied only if the panel is open on the
                // global tab; it sets the scroll to the top.
                LeanTween.delayedCall(Time.deltaTime, () => 
                {
                    if (Open && GlobalChatTab.activeInHierarchy) PanelToHide.GetComponentInChildren<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition = 1;
                });
            }
        }
        // The guild manager instance may be null, for example before a guild exists; the guild tab
        // is then left alone.
        if (GuildManagerUX.Instance.GuildChatManagerInstance != null)
        {
            if ((GuildManagerUX.Instance.GuildChatManagerInstance.newMessages || GuildChatPopulated < GuildManagerUX.Instance.GuildChatManagerInstance._messageList.Count))
            {
                int count2 = GuildChatPopulated;
                if (GuildChatPopulated == 40)
                {
					Destroy(GuildChatContainer.GetChild(0).gameObject);
					GuildChatPopulated--;
				}
				while (GuildChatPopulated < GuildManagerUX.Instance.GuildChatManagerInstance._messageList.Count)
                {
					AddChatMessage(GuildManagerUX.Instance.GuildChatManagerInstance._messageList[GuildChatPopulated++], GuildChatContainer);
                }
                GuildManagerUX.Instance.GuildChatManagerInstance.newMessages = false;
                if (count2 != GuildChatPopulated)
                {
                    LeanTween.delayedCall(Time.deltaTime, () =>
                    {
                        if (Open && GuildChatTab.activeInHierarchy) PanelToHide.GetComponentInChildren<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition = 1;
                    });
                }   
            }
        }
    }

    public void ClickGuild()
    {
        if (PublicSelected)
        {
            // An empty session id is treated as offline, and the tab stays unchanged.
            if (String.IsNullOrEmpty(Anvil.Session.SessionID))
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("currently_offline"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("guild_offline_message"), null, null);
                return;
            }
            // Switches tabs only with a current guild. Otherwise the message depends on whether
            // the guild manager's initial sync has finished.
            if(GuildManagerUX.Instance.CurrentGuild != null)
            {
                GlobalTabButton.color = UnselectedColor;
                GlobalTabButtonIcon.color = UnselectedColor;
                GuildTabButton.color = SelectedColor;
                GuildTabButtonIcon.color = SelectedColor;
				GlobalUnselected.gameObject.SetActive(true);
				GuildUnselected.SetActive(false);
                GuildChatTab.SetActive(true);
                GlobalChatTab.SetActive(false);
                PublicSelected = false;
                Header.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocStringFormat("{0} Chat", GuildManagerUX.Instance.CurrentGuild.Name));
            }
            else if (GuildManagerUX.Instance.InitialDone)
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("join_a_guild"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("join_guild_access_chat"), null, null);
            }
            else
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("currently_syncing_guild"), EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("try_again_in_a_minute"), null, null);
            }
        }
        else
        {
            return;
        }
    }

    public void ClickPublic()
    {
        if (!PublicSelected)
        {
            GlobalTabButton.color = SelectedColor;
            GlobalTabButtonIcon.color = SelectedColor;
            GuildTabButton.color = UnselectedColor;
            GuildTabButtonIcon.color = UnselectedColor;
			GlobalUnselected.gameObject.SetActive(false);
			GuildUnselected.SetActive(true);
            GuildChatTab.SetActive(false);
            GlobalChatTab.SetActive(true);
            PublicSelected = true;
            Header.SetText(EVVONEX.PELMEVEL.RTS.ProtoData.RTSData.LocString("Chat"));
        }
        else
        {
            return;
        }
    }

    public void ClearGuildChat()
    {
		// Destroys every guild item and resets the counter, so Update rebuilds the tab from the
		// full guild list. It then falls back to the public tab.
		foreach (Transform child in GuildChatContainer)
        {
            Destroy(child.gameObject);
        }
        GuildChatPopulated = 0;
        ClickPublic();
    }

    public void Slide()
    {
            
    }
    public void SlideIn()
    {

    }

    public void DragIn(BaseEventData eventData)
    {
        PointerEventData ped = eventData as PointerEventData;

        // Follows only the horizontal pointer delta, then clamps x between the closed and open
        // positions.
        gameObject.transform.parent.localPosition += new Vector3(ped.delta.x, 0);
        if (gameObject.transform.parent.localPosition.x < PositionClosed.x)
        {
            gameObject.transform.parent.localPosition = PositionClosed;
        }
        else if (gameObject.transform.parent.localPosition.x > PositionOpen.x)
        {
            gameObject.transform.parent.localPosition = PositionOpen;
        }
    }

    public void EndDrag(BaseEventData eventData)
    {
    }
    public void StartDrag(BaseEventData eventData)
    {
    }

    public void AddChatMessage(ChatMessage message , Transform chatContainer)
    {
        // Builds an item from the prefab and places it with AddToContainer in the given container.
        GameObject messagePrefab = Instantiate(ChatMessagePrefab);
		ChatItem messageItem = messagePrefab.GetComponent<ChatItem>();
		messageItem.Name.SetText(message.userName);
		messageItem.Message.SetText(message.message);

        AddToContainer(messagePrefab.transform, message.timestamp, chatContainer);
    }

    public void SendChatMessage()
    {
		// Blank input is ignored.
		if (!input.text.Equals(String.Empty))
        {
			GameObject messagePrefab = Instantiate(ChatMessagePrefab);
			ChatItem messageItem = messagePrefab.GetComponent<ChatItem>();
			messageItem.Name.SetText(Anvil.BuilderSim.Player.Name);
			messageItem.Message.SetText(input.text);

            if (PublicSelected)
            {
				// The local item goes in as the first sibling. The message is sent only with a
				// session id. The counter is bumped to account for the item added here.
				messagePrefab.transform.SetParent(ChatContainer, false);
				messagePrefab.transform.SetAsFirstSibling();
				if (Anvil.Session != null && Anvil.Session.SessionID != null)
                {
					ChatManagerUX.Instance.SendChatMessage(Anvil.BuilderSim.Player.Name, input.text, "english");
				}
				input.text = String.Empty;
				ChatPopulated++;
			}
            else
            {
				messagePrefab.transform.SetParent(GuildChatContainer, false);
				messagePrefab.transform.SetAsFirstSibling();
				// Guild sends also need a guild chat manager; the item and counter change either
				// way.
				if (Anvil.Session != null && Anvil.Session.SessionID != null && GuildManagerUX.Instance.GuildChatManagerInstance != null)
                {
					GuildManagerUX.Instance.GuildChatManagerInstance.SendChatMessage(Anvil.BuilderSim.Player.Name, input.text, "english");
				}
				input.text = String.Empty;
				GuildChatPopulated++;
			}
			LeanTween.delayedCall(Time.deltaTime, () => 
            {
                // Scrolls to the top only if the panel is open, whichever tab is active.
                if(Open)PanelToHide.GetComponentInChildren<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition = 1;
            });
        }
    }

	private void AddToContainer(Transform entry, long timestamp, Transform container)
    {
		// The loop leaves index equal to the container's child count, so the entry is placed after
		// all existing children.
		int index = 0;
		for (int i = 0; i < container.childCount; i++)
        {
			index++;
		}
		entry.SetParent(container, false);
		entry.SetSiblingIndex(index);
    }
}
