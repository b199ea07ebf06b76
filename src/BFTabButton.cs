/*
 * Implements a tab button that, when clicked, selects itself and deselects the other BFTabButtons
 * found under the same parent, swapping its sprite and showing its arrow and panel. The group is
 * gathered in Awake and can be gathered again with RefreshTabGroups after tabs change. Clicks are
 * ignored while a quest message blocks input, and quest rules can stop a click from changing the
 * selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class BFTabButton : BFButton
{
    public Sprite DefaultSprite;

    public Sprite SelectedSprite;

    public GameObject SelectedArrow;
    
    public GameObject TabPanel;

    public TextMeshProUGUI PipAmount;

    public System.Action TabSelected;
    
    public TextMeshProUGUI Text;
    
    private Image _image;
    private bool _selected;

    /* All tab buttons in a group, such as the attack menu tab buttons
     *  are linked together whenever one of them is selected the 
     *  others are unselected.
     */
    private BFTabButton[] _tabGroup;

    protected override void Awake()
    {
        _image = GetComponent<Image>();
        if(transform.parent != null)
        {
            // GetComponentsInChildren includes this button and any nested descendants, and by
            // default skips inactive objects, so tabs that are inactive at this point are left out
            // of the group.
            _tabGroup = transform.parent.GetComponentsInChildren<BFTabButton>();    
        }
    }

    public void RefreshTabGroups()
    {
        if (transform.parent != null)
        {
            _tabGroup = transform.parent.GetComponentsInChildren<BFTabButton>();
        }
    }
    
    public override void OnPointerClick(PointerEventData eventData)
    {
        bool disabled = false;
        if (EVVONEX.Anvil.Anvil.BuilderSim != null && EVVONEX.Anvil.Anvil.BuilderSim.QuestManager != null)
        {
            disabled = EVVONEX.Anvil.Anvil.BuilderSim.QuestManager.IsButtonDisabled(GetParentDialogName(), name);
        }
        // While input is blocked the base click handler is skipped too; a quest-disabled tab still
        // passes the click to the base handler but leaves the selection unchanged.
        if (UIManager.Instance.InputBlockedByQuestMessage)
            return;

        if (!disabled)
        {
            if (!_selected)
            {
                SetSelected(true);
                if (_tabGroup != null)
                {
                    for (int i = 0; i < _tabGroup.Length; i++)
                    {
                        if (_tabGroup[i] != this)
                        {
                            _tabGroup[i].SetSelected(false);
                        }
                    }
                }
            }
        }
        base.OnPointerClick(eventData);
    }


    public void SetSelected(bool selected)
    {
        if (_image != null)
        {
            _image.sprite = selected ? SelectedSprite : DefaultSprite;
        }
        if (SelectedArrow != null)
            SelectedArrow.SetActive(selected);

        if (TabPanel != null)
            TabPanel.SetActive(selected);
        
        // Fires the callback only when the tab changes from unselected to selected, which is why
        // _selected is updated after this check.
        if(selected && !_selected && TabSelected != null)
        {
            TabSelected();
        }
        _selected = selected;
    }

    public void SetAmount(int amount)
    {
        if(amount > 0)
        {
            PipAmount.SetText(amount.ToString());
        }

        // Hides the pip's parent for zero or negative amounts; in that case the text keeps its old
        // value.
        PipAmount.transform.parent.gameObject.SetActive(amount > 0);
    }
}
