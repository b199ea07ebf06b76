/*
 * Drives a button that shows a localized label and zero or more resource costs, each drawn by a
 * CostText component. Awake finds the label and the cost displays. Each Setup overload calls Awake
 * itself while the label is unset, so Setup also works if called before Awake has run. The array
 * overload adds cost displays on demand by cloning the last one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

using EVVONEX.PELMEVEL.RTS.ProtoData;

public class BFResourceButton : BFButton
{
    private TextMeshProUGUI _text;

    /// <summary>
    /// Holds the CostText on this object if it has one, otherwise every CostText among its
    /// children; index 0 is the display used by the single-cost and label-only overloads.
    /// </summary>
    private List<CostText> _costTexts = new List<CostText>();

    protected override void Awake()
    {
        if (_text == null)
        {
            _text = gameObject.GetNamedChild<TextMeshProUGUI>("Text");
            CostText singleCostText = GetComponent<CostText>();
            if (singleCostText != null)
            {
                _costTexts.Add(singleCostText);
            }
            else
            {
                _costTexts.AddRange(GetComponentsInChildren<CostText>());
            }
        }
        base.Start();
    }

    public void Setup(string text, RTSResource resource, EVVONEX.Core.Math.FixedPointNumber cost)
    {
        if (_text == null)
        {
            Awake();
        }

        _text.SetText(RTSData.LocString(text));
        _costTexts[0].Setup(resource, cost);
        Refresh();
    }

    public void Setup(string text)
    {
        if (_text == null)
        {
            Awake();
        }

        _text.SetText(RTSData.LocString(text));
        // Hides the cost display and also its icon and text objects, leaving only the label
        // visible.
        _costTexts[0].SetGameObjectActive(false);
        _costTexts[0].ResourceImage.gameObject.SetActive(false);
        _costTexts[0].Text.gameObject.SetActive(false);

        Refresh();
    }

    public void Setup(string text, EVVONEX.PELMEVEL.RTS.Cost[] costs)
    {
        if (_text == null)
        {
            Awake();
        }

        _text.SetText(RTSData.LocString(text));

        int i;
        if (costs != null)
        {
            for (i = 0; i < costs.Length; i++)
            {
                // Costs that are not resource costs are skipped but still use up index i, so their
                // slot keeps its earlier state: with costs [resource, other, resource] and two
                // displays, slot 0 is set, slot 1 is untouched and slot 2 is cloned from slot 1.
                var resourceCost = (costs[i] as EVVONEX.PELMEVEL.RTS.BuilderResourceCost);
                if (resourceCost == null)
                {
                    continue;
                }

                CostText currentCostText;
                if (i < _costTexts.Count)
                {
                    currentCostText = _costTexts[i];
                }
                else
                {
                    // The clone is placed directly after the last display, so the on-screen order
                    // follows the cost order.
                    var previousCostText = _costTexts[_costTexts.Count-1].gameObject;
                    currentCostText = GameObject.Instantiate(previousCostText, previousCostText.transform.parent).GetComponent<CostText>();
                    currentCostText.transform.SetSiblingIndex(previousCostText.transform.GetSiblingIndex()+1);
                    _costTexts.Add(currentCostText);
                }

                currentCostText.Setup(resourceCost.Resource, resourceCost.Amount);
                currentCostText.gameObject.SetActive(true);
            }
            // Displays past the last cost are hidden; unlike the other overloads, this one does
            // not call Refresh.
            for(; i < _costTexts.Count; ++i)
            {
                _costTexts[i].gameObject.SetActive(false);
            }
        }
    }

    private void Refresh()
    {
        foreach (var costText in _costTexts)
        {
            costText.Refresh();
        }
    }
}
