using System.Collections.Generic;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The bonuses one team's living units give to every unit of the team with matching tags
    /// (work output, mana cost): added when such a unit spawns, taken away when it dies.
    /// </summary>
    public sealed class BattleSimTeamGlobals
    {
        private readonly List<UnitTeamGlobalBonusData> mActiveBonuses = new List<UnitTeamGlobalBonusData>();

        /// <summary>
        /// Adds a bonus (apply) or takes one instance of it away.
        /// </summary>
        public void ApplyModifier(UnitTeamGlobalBonusData bonus, bool apply)
        {
            if (apply)
            {
                mActiveBonuses.Add(bonus);
                return;
            }

            for (int i = 0; i < mActiveBonuses.Count; i++)
            {
                UnitTeamGlobalBonusData active = mActiveBonuses[i];
                if (active.Type == bonus.Type && active.TargetUnitTags == bonus.TargetUnitTags && active.Value == bonus.Value)
                {
                    mActiveBonuses.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// The sum of the active bonuses of the type that target any of the unit's tags.
        /// </summary>
        public FixedPointNumber GetModifier(UnitTagsData unitTags, UnitTeamGlobalBonusType type)
        {
            FixedPointNumber total = FixedPointNumber.Zero;
            for (int i = 0; i < mActiveBonuses.Count; i++)
            {
                UnitTeamGlobalBonusData bonus = mActiveBonuses[i];
                if (bonus.Type == type && SharesTag(bonus.TargetUnitTags.Tags, unitTags.Tags))
                {
                    total += bonus.Value;
                }
            }

            return total;
        }

        private static bool SharesTag(BitVector64 a, BitVector64 b)
        {
            for (int bit = 0; bit < 64; bit++)
            {
                if (a[bit] && b[bit])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
