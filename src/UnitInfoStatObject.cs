/*
 * Holds inspector references for one stat entry: a header, two description texts, a resource icon,
 * filled and empty panels, an upgrade glow, and the skill, level and card data behind it. The
 * class has no behaviour of its own.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEntityID = System.Int32;

public class UnitInfoStatObject : MonoBehaviour
{
    public TextMeshProUGUI StatHeader;
    public TextMeshProUGUI StatDesc;
    public TextMeshProUGUI StatDesc2;
    public Image ResourceImage;
    public GameObject StatPanel;
    public GameObject EmptyPanel;
    public GameObject UpgradedGlow;
    public ProtoSkillLevel SkillLevel;
    public ProtoSkill Skill;
    public RuntimeCardReference cardRef;
}
