using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.Core.Collections;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Resistances and immunities per damage type, indexed by the type's bit position, so only
    /// indices 0 to 31 are ever stored.
    /// </summary>
    public sealed class DamageTypeToModifierTable
    {
        /// <summary>
        /// Created lazily on the first adjustment and sized by the loaded damage type count, so it
        /// stays null while nothing has been adjusted.
        /// </summary>
        private FixedPointNumber[] mTypeFractionModifiers;
        private FixedPointNumber[] mTypeAmountModifiers;
        private BitVector32 mTypeImmunities;
        /// <summary>
        /// A bit is set when a type has a nonzero fraction or amount, so lookups can skip the
        /// arrays for untouched types.
        /// </summary>
        private BitVector32 mTypesModified;

        #region Constructors (1) 

        public DamageTypeToModifierTable()
        {
            mTypeImmunities = new BitVector32();
            mTypesModified = new BitVector32();
        }

        #endregion Constructors 

        #region Methods (6) 

        // Public Methods (4) 

        /// <summary>
        /// Adjusts the fraction and amount modifiers of the given damage type.
        /// </summary>
        public DamageTypeToModifierTable AdjustType(int typeIndex, FixedPointNumber fraction, FixedPointNumber amount)
        {
            // Bail on invalid type index
            if (typeIndex < 0 || typeIndex >= 32)
                return this;

            // Check for bogus case
            if (fraction.IsZero && amount.IsZero)
                return this;

            // This is a class, so result is the same object and the adjustment changes this
            // instance, not a copy.
            DamageTypeToModifierTable result = this;
            result.AdjustTypeInternal(typeIndex, fraction, amount);
            return result;
        }

        /// <summary>
        /// Initialize instance if not already initialized
        /// </summary>
        private void InitializeModifiers()
        {
            // Repeat calls keep the existing values, so adjustments keep adding up on the same
            // arrays.
            if (mTypeFractionModifiers != null)
                return;

            IList<ProtoData.ProtoBase> damageTypes = ProtoData.RTSData.LoadedData.GetProtoInstances<ProtoData.ProtoDamageType>();

            // If fewer than 32 damage types are loaded, an index below 32 that passed the range
            // check can still be past the end of these arrays.
            mTypeFractionModifiers = new FixedPointNumber[damageTypes.Count];
            mTypeAmountModifiers = new FixedPointNumber[damageTypes.Count];
        }

        /// <summary>
        /// Adjusts this type and updates flags
        /// </summary>
        private bool AdjustTypeInternal(int typeIndex, FixedPointNumber fraction, FixedPointNumber amount)
        {
            // Bail on invalid type index
            if (typeIndex < 0 || typeIndex >= 32 || (fraction.IsZero && amount.IsZero))
                return false;

            // Initialize array
            InitializeModifiers();

            // Update fractional amount
            FixedPointNumber newFraction = mTypeFractionModifiers[typeIndex] + fraction;

            // No negative fractions allowed
            if (newFraction.IsNegative)
                newFraction = FixedPointNumber.Zero;

            // Also, no fraction greater than 100% allowed
            if (newFraction > FixedPointNumber.One)
                newFraction = FixedPointNumber.One;
     
            // Set the final amounts and bits for this type
            mTypeFractionModifiers[typeIndex] = newFraction;
            // The amount adds to the old value like the fraction does. For example, two
            // adjustments of 0.3 give 0.6, and amounts 5 then 2 give 7.
            FixedPointNumber newAmount = mTypeAmountModifiers[typeIndex] + amount;
            mTypeAmountModifiers[typeIndex] = newAmount;
            // Clamping can bring the fraction back to zero, and then a zero amount also clears the
            // bit.
            mTypesModified[typeIndex] = !newFraction.IsZero || !newAmount.IsZero;

            return true;
        }

        public DamageTypeToModifierTable AddImmunity(int typeIndex)
        {
            // Bail on invalid type index
            if (typeIndex < 0 || typeIndex >= 32)
                return this;

            // Same instance as this, because the type is a class.
            DamageTypeToModifierTable result = this;
            result.mTypeImmunities[typeIndex] = true;
            return result;
        }

        /// <summary>
        /// Checks to see if this target is immune to a given damage type
        /// </summary>
        public bool IsImmune(BitVector32 incomingDamageTypes)
        {
            // Bail on bogus case
            if (mTypeImmunities.IsAllClear)
                return false;

            // Check for intersection (fast)
            if (mTypeImmunities.And(incomingDamageTypes).IsNotZero)
                return true;

            // With no immunities, or no overlap with the incoming types, the target takes damage
            // as usual.
            return false;
        }

        /// <summary>
        /// Returns the greatest modifier for a given set of incoming damage types
        /// </summary>
        public FixedPointNumber GetGreatestDamagePercentResistance(BitVector32 incomingDamageTypes)
        {
            // Zero means no resistance. It is returned when nothing is modified or no incoming
            // type overlaps.
            FixedPointNumber result = FixedPointNumber.Zero;

            // If immune to any incoming damage types, then damage is zero
            if (IsImmune(incomingDamageTypes))
                return FixedPointNumber.One; // 100%

            // Bail on bogus case
            if (mTypesModified.IsAllClear)
                return result;

            // Which between the given damage types are actually valid?
            BitVector32 modifierTypes = incomingDamageTypes.And(mTypesModified);

            // Bail on bogus case
            if (modifierTypes.IsAllClear)
                return result;

            // Get the modifier for each type, and take the maximum of all modifiers
            FixedPointNumber maxModifier = FixedPointNumber.Zero;

            // Note: Guaranteed at least 1 type or this loop doesn't execute
            foreach (int typeIndex in modifierTypes.SetBitIndices)
            {
                // The fraction was clamped to 0 to 1 when stored, so the maximum also stays in
                // that range.
                FixedPointNumber tentative = mTypeFractionModifiers[typeIndex];
                maxModifier = FixedPointNumber.Max(maxModifier, tentative);
            }

            return maxModifier;
        }

        /// <summary>
        /// Same as the percent lookup but over the flat amounts. Immunity returns One here as a
        /// marker, not as a real amount of one.
        /// </summary>
        public FixedPointNumber GetGreatestDamageAmountResistance(BitVector32 incomingDamageTypes)
        {
            FixedPointNumber result = FixedPointNumber.Zero;

            // If immune to any incoming damage types, then damage is zero
            if (IsImmune(incomingDamageTypes))
                return FixedPointNumber.One;

            // Bail on bogus case
            if (mTypesModified.IsAllClear)
                return result;

            // Which between the given damage types are actually valid?
            BitVector32 modifierTypes = incomingDamageTypes.And(mTypesModified);

            // Bail on bogus case
            if (modifierTypes.IsAllClear)
                return result;

            // Get the modifier for each type, and take the maximum of all modifiers
            FixedPointNumber maxModifier = FixedPointNumber.Zero;

            // Note: Guaranteed at least 1 type or this loop doesn't execute
            foreach (int typeIndex in modifierTypes.SetBitIndices)
            {
                // Amounts are not clamped, so a negative amount counts as zero against the zero
                // starting maximum.
                FixedPointNumber tentative = mTypeAmountModifiers[typeIndex];
                maxModifier = FixedPointNumber.Max(maxModifier, tentative);
            }

            return maxModifier;
        }

        /// <summary>
        /// Fills UI data with every immune type and every type whose resistance fraction is
        /// nonzero.
        /// </summary>
        internal void PopulateUserInterfaceData(DamageMatrixUserInterfaceData data)
        {
            // Immunities
            foreach (var tempDamageType in mTypeImmunities.GetProtosEnumerator<ProtoData.ProtoDamageType>())
            {
                data.InputTypeImmunities.Add(tempDamageType);
            }

            if (!mTypesModified.IsAllClear)
            {
                // Damage matrix correctly lines up based on the "ordering" and can assume that ALL types are at least one.
                foreach (var tempDamageType in mTypesModified.GetProtosEnumerator<ProtoData.ProtoDamageType>())
                {
                    // Should be valid since we iterated on this set
                    int index = tempDamageType.Id.Index;

                    // Get the final modifier
                    FixedPointNumber mod = mTypeFractionModifiers[index];
                    // A type can be marked as modified with an amount only, and those are left out
                    // of the resistance list.
                    if (mod.IsZero)
                        continue;

                    data.InputTypeResistances.Add(tempDamageType, mod);
                }
            }            
        }
        #endregion Methods 
    }
}
