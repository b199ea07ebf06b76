/*
 * Passes a row's category to the row's BFScrollPanelCategory component, when the row has one.
 */
using UnityEngine;

public partial class BFScrollPanel
{
    partial void SetupCategoryRow(Transform row, Category category)
    {
        BFScrollPanelCategory header = row.GetComponent<BFScrollPanelCategory>();
        if (header != null)
        {
            header.Setup(category);
        }
    }
}
