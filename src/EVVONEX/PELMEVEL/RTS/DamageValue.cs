/*
 * A value type carrying a base damage number with its type bits, crit flags, multiplier and two
 * resistances. FinalValue combines them in a fixed order: multiply by Modifier, scale by one minus
 * PercentResistance, then subtract AmountResistance down to a global minimum. IsModified and Grade
 * compare the result with BaseValue to grade a value as Normal, Good or Bad. ToString prints every
 * stage.
 */
using System.Text;
using EVVONEX.Core.Math;
using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Wrapper on damage with associated types and modification parameters
    /// </summary>
    public struct DamageValue
    {
        #region Fields (7) 

        /// <summary>
        /// Bit set of the damage types this value carries; the single-argument constructor leaves
        /// it empty.
        /// </summary>
        public BitVector32 DamageTypes;
        public bool IsCrit;
        public bool IsForcedCrit;
        /// <summary>
        /// The un-modified damage value
        /// </summary>
        public FixedPointNumber BaseValue;
        /// <summary>
        /// The multiplier applied to the base value
        /// </summary>

        public FixedPointNumber Modifier;
        /// <summary>
        /// A fraction from 0 to 1 of the modified value that is removed; FinalValue ignores it
        /// unless it is greater than zero.
        /// </summary>
        public FixedPointNumber PercentResistance;

        /// <summary>
        /// A flat amount subtracted after the percent step; FinalValue ignores it unless it is
        /// greater than zero.
        /// </summary>
        public FixedPointNumber AmountResistance;
        #endregion Fields 

        #region Constructors (2) 
        public DamageValue(FixedPointNumber baseValue)
        {
            DamageTypes = new BitVector32();
            IsCrit = false;
            IsForcedCrit = false;
            BaseValue = baseValue;
            // A neutral multiplier of One with zero resistances leaves FinalValue equal to
            // BaseValue.
            Modifier = FixedPointNumber.One;
            PercentResistance = FixedPointNumber.Zero;
            AmountResistance = FixedPointNumber.Zero;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DamageValue(FixedPointNumber baseValue, BitVector32 damageTypes, FixedPointNumber modifier,
            FixedPointNumber resistance)
        {
            DamageTypes = damageTypes;
            IsCrit = false;
            IsForcedCrit = false;
            BaseValue = baseValue;
            Modifier = modifier;
            PercentResistance = resistance;
            AmountResistance = FixedPointNumber.Zero;
        }
        #endregion Constructors 

        #region Properties (3)
        /// <summary>
        /// The default modifier is One, so this is false for a plain value
        /// from the single-argument constructor.
        /// </summary>
        public bool IsModified
        {
            get
            {
                // The modifier is compared with One rather than zero, since One is the unmodified
                // state.
                return (Modifier - FixedPointNumber.One).IsNotZero
                       || PercentResistance.IsNotZero
                       || AmountResistance.IsNotZero;
            }
        }

        /// <summary>
        /// Strictly greater, so a final value equal to the base is neither buffed nor debuffed.
        /// </summary>
        public bool IsBuffed(FixedPointNumber finalValue)
        {
            return finalValue > BaseValue;
        }

        public bool IsDeBuffed(FixedPointNumber finalValue)
        {
            return finalValue < BaseValue;
        }
        // Returns the final value assuming immunity checks are handled by IsImmune
        public FixedPointNumber FinalValue
        {
            get
            {
                // A zero modifier short-circuits to zero, skipping both resistances.
                if (Modifier.IsZero)
                    return Modifier;

                // Example: base 100 with modifier 1.5 gives 150, and 20% percent resistance turns
                // it into 150 × 0.8 = 120.
                FixedPointNumber result = BaseValue;
                result *= Modifier;

                if (PercentResistance.IsGreaterThanZero)
                {
                    FixedPointNumber percent = FixedPointNumber.One - PercentResistance;
                    result *= percent;
                }

                // Continuing the example, an amount resistance of 30 gives 90. The subtraction
                // runs only when the value is above 1, and the result is raised to
                // DamageResistanceMin if it falls below that.
                if (AmountResistance.IsGreaterThanZero)
                {
                    // Cannot go lower than 1 at this point.
                    if (result > FixedPointNumber.One)
                    {
                        result -= AmountResistance;
                        if (result < ProtoData.RTSData.ProtoGlobals.Battle.DamageResistanceMin)
                            result = ProtoData.RTSData.ProtoGlobals.Battle.DamageResistanceMin;
                    }
                }
                return result;
            }
        }

        public DamageValueGrading Grade
        {
            get
            {
                // A modified value is graded Bad unless it ends strictly above base. For example,
                // modifier 2 with 50% resistance gives 100 × 2 × 0.5 = 100, which is Bad, not
                // Normal.
                if (IsModified)
                {
                    FixedPointNumber finalValue = FinalValue;
                    if(IsBuffed(finalValue))
                        return DamageValueGrading.Good;
                    else
                        return DamageValueGrading.Bad;
                }
                else
                    return DamageValueGrading.Normal;
            }
        }
        #endregion Properties 

        #region Methods (2)
        #region Operator Overloads 
        /// <summary>
        /// Evaluates FinalValue, so the output reflects current fields and the global resistance
        /// minimum.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder(64);
            builder.Append("[DMG");
            builder.Append(" Base=");
            builder.Append(BaseValue);
            builder.Append(" Mod%=");
            builder.Append(Modifier);
            builder.Append(" Resist%=");
            builder.Append(PercentResistance);
            builder.Append(" Resist AMT=");
            builder.Append(AmountResistance);
            builder.Append(" Final=");
            builder.Append(FinalValue);

            if(IsCrit)
                builder.Append(" +CRIT");
            if(IsForcedCrit)
                builder.Append(" +ForcedCRIT");
            builder.Append("]");
            return builder.ToString();
        }
        #endregion Operator Overloads 
        #endregion Methods 
    }
}
