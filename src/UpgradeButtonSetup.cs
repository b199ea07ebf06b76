/*
 * Holds an upgrade button's label, its parallel lists of cost amount texts and icons, and the cost
 * container object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UpgradeButtonSetup : MonoBehaviour
{
    public TextMeshProUGUI UpgradeText;
    public List<TextMeshProUGUI> ResourceAmount;
    public List<Image> ResourceIcon;
    public GameObject ResourceCostGO;
}
