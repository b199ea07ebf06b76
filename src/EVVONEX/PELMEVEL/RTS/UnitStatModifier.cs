using System.Collections.Generic;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A change to one of a unit's stats: the stat, the amount and how the amount applies
    /// (absolute, percent of the base or current value, or assigned).
    /// </summary>
    public struct UnitStatModifier
    {
        public UnitStatType StatType;
        public FixedPointNumber Value;
        public EffectRelativityType Relativity;

        public UnitStatModifier(UnitStatType statType, FixedPointNumber value, EffectRelativityType relativity)
        {
            StatType = statType;
            Value = value;
            Relativity = relativity;
        }

        /// <summary>
        /// Compares stat types without boxing, for dictionaries keyed by stat.
        /// </summary>
        public static IEqualityComparer<UnitStatType> TypeComparer
        {
            get { return StatTypeComparer.sInstance; }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", StatType, Relativity, Value);
        }

        private sealed class StatTypeComparer : IEqualityComparer<UnitStatType>
        {
            public static readonly StatTypeComparer sInstance = new StatTypeComparer();

            public bool Equals(UnitStatType a, UnitStatType b)
            {
                return a == b;
            }

            public int GetHashCode(UnitStatType type)
            {
                return (int)type;
            }
        }
    }
}
