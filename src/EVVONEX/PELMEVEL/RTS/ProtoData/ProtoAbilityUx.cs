/*
 * Holds the presentation data for an ability: icons, localized texts, animation names, projectile,
 * ground, sound and buff effects, a slot and trigger names. Load reads these after the base proto
 * data in a fixed order that must match the stored layout, and it fills the private and public
 * lists through the reader. The accessors cope with short lists. A launch point past the end gives
 * an empty string. A missing plus or minus ground effect falls back to the normal one, and an
 * empty list gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;

using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// The category name is "ability_ux".
    /// </summary>
    [ProtoDataCategoryName("ability_ux")]
    public sealed class ProtoAbilityUx : ProtoBase
    {
        public string IconId;
        /// <summary>
        /// This can be null, and then SocketedIconId falls back to IconId.
        /// </summary>
        private string mSocketedIconId;
        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public LocalizedString FriendlyDescription = LocalizedString.Uninitialized;
        public bool ProjectileTrackTarget;
        public FixedPointNumber ProjectileArc;
        public bool IgnoreCooldownBar;
        public bool NoProjectileAnim;
        public bool Hidden;

        private string m3dIconId = String.Empty;

        /// <summary>
        /// AnimTrigger returns this same list object, so callers that change it change the loaded
        /// data.
        /// </summary>
        private List<string> mAnimTrigger = new List<string>();
        public List<string> AnimStates = new List<string>();

        public string SpellTowerProjectileFx = String.Empty;
        public string SpellTowerCastFx = String.Empty;
        public string ProjectileFx = String.Empty;
        public string ArcProjectileFx = String.Empty;
        private List<string> mProjectileLaunchPoints = new List<string>();
        private List<string> mGroundEffects = new List<string>();
        public string SoundFx = String.Empty;

        public string BuffFx = String.Empty;
        public string BuffFxAttach = String.Empty;

        /// <summary>
        /// The default is -1 until Load replaces it.
        /// </summary>
        public int Slot = -1;
        public string DamageTrigger = String.Empty;
        public string DOTTrigger = String.Empty;

        /// <summary>
        /// The ID of the icon option to display in dialogs.
        /// EX: Icons used in Skilltree.
        /// </summary>
        public string SocketedIconId { get { return mSocketedIconId ?? IconId; } }

        /// <summary>
        /// The ID of the icon option to display in combat hud.
        /// EX: Ability icons on the combat hud.
        /// </summary>
        public string IconId3d { get { return m3dIconId; } }

        /// <summary>
        /// Animation trigger this ability will cause when used.
        /// </summary>
        public List<string> AnimTrigger { get { return mAnimTrigger; } }

        public string GetProjectileLaunchPoint(int index)
        {
            // Any index at or beyond the list count gives an empty string instead of an entry.
            return index < mProjectileLaunchPoints.Count ? mProjectileLaunchPoints[index] : String.Empty;
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            // The read order differs from the declaration order, so a change here must follow the
            // stored layout exactly.
            IconId = reader.ReadId();
            mSocketedIconId = reader.ReadId();
            m3dIconId = reader.ReadStringOrEmpty();
            FriendlyName.Load(reader);
            FriendlyDescription.Load(reader);
            ProjectileFx = reader.ReadStringOrEmpty();
            SpellTowerCastFx = reader.ReadStringOrEmpty();
            SpellTowerProjectileFx = reader.ReadStringOrEmpty();

            // Entries are positional: index 0 is normal, 1 is plus and 2 is minus.
            reader.ReadList(mGroundEffects);
            SoundFx = reader.ReadStringOrEmpty();

            // This reads through the AnimTrigger property, which is the mAnimTrigger list itself.
            reader.ReadList(AnimTrigger);
            reader.ReadList(AnimStates);

            reader.ReadList(mProjectileLaunchPoints);
            BuffFx = reader.ReadStringOrEmpty();
            BuffFxAttach = reader.ReadStringOrEmpty();

            // ProjectileArc comes after the buff strings, and ArcProjectileFx is read last.
            ProjectileArc = reader.Read<FixedPointNumber>();

            Slot = reader.ReadNoneOrPositiveInt32();
            DamageTrigger = reader.ReadStringOrEmpty();
            DOTTrigger = reader.ReadStringOrEmpty();

            NoProjectileAnim = reader.ReadBoolean();
            Hidden = reader.ReadBoolean();

            ProjectileTrackTarget = reader.ReadBoolean();
            IgnoreCooldownBar = reader.ReadBoolean();

            ArcProjectileFx = reader.ReadStringOrEmpty();
        }

        // Ability ux without their own plus/minus ground effects fall back to the normal one,
        // while ability ux defined with all ground effects keep using them.
        public string GetGroundEffect(DamageValueGrading grade)
        {
            // Any grade other than these three gives null.
            switch (grade)
            {
                case DamageValueGrading.Normal:
                    return GroundEffectAttackNormal;
                case DamageValueGrading.Good:
                    return GroundEffectAttackPlus;
                case DamageValueGrading.Bad:
                    return GroundEffectAttackMinus;
                default:
                    return null;
            }

        }

        /// <summary>
        /// With ["a"], all three grades give "a". With ["a","b"], minus falls back to "a". With an
        /// empty list, every grade gives null.
        /// </summary>
        public string GroundEffectAttackNormal { get { return mGroundEffects.Count >= 1 ? mGroundEffects[0] : null; } }

        public string GroundEffectAttackPlus { get { return mGroundEffects.Count >= 2 ? mGroundEffects[1] : GroundEffectAttackNormal; } }

        public string GroundEffectAttackMinus { get { return mGroundEffects.Count >= 3 ? mGroundEffects[2] : GroundEffectAttackNormal; } }

    }
}
