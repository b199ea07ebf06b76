/*
 * Fills one category row from a BFScrollPanel.Category: its localized name, an optional count
 * label and an optional button that runs the category's callback. Amount and Button may be left
 * unassigned, and the count or button setup is then skipped.
 */
using System.Linq;

using UnityEngine;
using TMPro;

using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

/// Visual component for creating scroll panel categories.
public class BFScrollPanelCategory : MonoBehaviour
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Amount;
    public BFButton Button;

    public void Setup(BFScrollPanel.Category category)
    {
        Name.SetText(RTSData.LocString(category.Name));

        if (Amount != null)
        {
            Amount.gameObject.SetActive(category.Current > -1 || category.Max > -1);
            // Max -1 gives the count alone, e.g. Current 3 shows "3", while Current 3 with Max 10
            // shows "3/10"; -1 in both fields hides the label.
            Amount.text = category.Max > -1
                ? string.Format("{0}/{1}", category.Current, category.Max)
                : category.Current.ToString();
        }

        if (Button != null && category.Callback != null)
        {
            // Clearing old listeners first stops a reused row from firing callbacks from earlier
            // Setup calls.
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener(() => { category.Callback(); });
        }
    }
}
