/*
 * Shows one skill or god ability row with its level, name, icon and tooltip. The skill overload
 * picks the ProtoSkillLevel entry for a 1-based level, greens the level and shows a glow when that
 * level matches the given stars during an upgrade, and grays the icon for locked or first levels.
 * The ability overload asks the god manager for the passive level and shows level 0 as locked.
 */
using System;
using System.Linq;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillXPSlider : MonoBehaviour
{
    public TMPro.TextMeshProUGUI            Level;
    public TMPro.TextMeshProUGUI            Name;
    public TMPro.TextMeshProUGUI            Subtext;
    public Image                            AbilityImage;
    public ProtoSkill                       Skill;
    public ProtoSkillLevel                  ProtoLevel;
    public GameObject                       UpgradeGlow;

    /// <summary>
    /// Levels is indexed from 0 while skillLevel counts from 1, so level 3 reads index 2 and level
    /// 0 is clamped to index 0.
    /// </summary>
    public void Setup(ProtoSkill skill, int skillLevel, int stars, ProtoCard card, bool upgrade = false, bool preview = false)
    {
        // SkillLevel
        ProtoLevel = skill.Levels[Math.Max(0, skillLevel - 1)];

        // The glow needs both an upgrade and this level's RequiredProgressionStep equal to stars;
        // the level number is then wrapped in a green rich-text tag.
        bool showGlow = upgrade && ProtoLevel.RequiredProgressionStep == stars;
        string format = showGlow ? "<color=green>{0}</color>" : "{0}";

        UIHelperExtensions.SetText(Level, string.Format(format, skillLevel));

        // if it's an upgrade and we get to upgrade this one right now, highlight it
        UIHelperExtensions.SetGameObjectActive(UpgradeGlow, showGlow);

        // attack bonus, defense bonus, etc
        if(Name != null)
        {
             UIHelperExtensions.SetText(Name, skill.Description);
        }

        // sword image used for bonus attack damage, shield image used with defense, etc
        if(AbilityImage != null)
        {
            // Grayscale when the level is at most 0 or an upgrade is shown, and the level is at
            // most 1: level 0 is always gray, level 1 only while upgrading, level 2 and up never.
            AbilityImage.material = (skillLevel <= 0 || upgrade) && skillLevel <= 1 ? UIManager.Instance.UiGrayscaleMaterial : null;
        }

        if(!string.IsNullOrEmpty(skill.Icon))
        {
            AbilityImage.sprite = UIManager.GetUISpriteByName(skill.Icon);
        }


        Skill   = skill;

        string showUnlockedAtLevel = string.Empty;
        // For a locked skill the unlock step comes from the first level entry, and its line is put
        // ahead of the level description in the tooltip.
        if (skillLevel == 0)
        {
            ProtoSkillLevel protoSkillLevel = skill.Levels[skillLevel];
            if (protoSkillLevel != null)
            {
                int unlockLevel = -1;
                unlockLevel = protoSkillLevel.RequiredProgressionStep;
                showUnlockedAtLevel = string.Format("<i>Unlocks at a Level {0}</i>\n", unlockLevel);
            }
        }

        if (preview)
        {
            // Preview steps one entry further back, so level 3 shows index 1 and levels 0 to 2 all
            // clamp to index 0; ProtoLevel keeps that entry afterwards.
            ProtoLevel = skill.Levels[Math.Max(0, skillLevel - 2)];
        }

        AbilityImage.AddTooltip(Skill.Description, showUnlockedAtLevel + ProtoLevel.Description);
    }

    public void Setup(ProtoAbility ability, ProtoGod protoGod)
    {
        ProtoAbilityUx uxProto = ability.UxId.Proto as ProtoAbilityUx;
        // A level of 0 here means the passive is not yet unlocked for this god.
        int level = Anvil.BuilderSim.GodManager.GetGodPassiveAbilityLevel(ability.Id, protoGod.Id, Anvil.BuilderSim);

        // Level text is left blank for a locked passive instead of showing 0.
        if(Level != null)
            UIHelperExtensions.SetText(Level, Level != null && level > 0 ? level.ToString() : string.Empty);

        if(Subtext != null)
        {
            // Subtext is shown only while locked, carrying RequiredTempleLevel in the unlock line;
            // the name and subtext both use the disabled color in that state.
            Subtext.gameObject.SetActive(level == 0);
            if (level == 0)
                UIHelperExtensions.SetText(Subtext, RTSData.LocStringFormat("Unlocks at God Level {0}", ability.RequiredTempleLevel));
            else
                UIHelperExtensions.SetText(Subtext, string.Empty);
            Subtext.color   = level == 0 ? UIManager.Instance.DisabledText : Color.white;
        }

        if(Name != null)
        {
            Name.color      = level == 0 ? UIManager.Instance.DisabledText : Color.white;
            UIHelperExtensions.SetText(Name, uxProto.FriendlyName);
        }

        UIHelperExtensions.SetGameObjectActive(UpgradeGlow, false);

        AbilityImage.AddTooltip(uxProto.FriendlyName, uxProto.FriendlyDescription);
        AbilityImage.sprite = UIManager.GetUISpriteByName(uxProto.IconId);
    }
}
