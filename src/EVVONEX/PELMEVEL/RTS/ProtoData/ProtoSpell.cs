/*
 * Defines a spell's data: which ability it plays, its mana cost, cooldown, warmup, range, UX and
 * upgrade path. Load is the only code here that fills these fields, reading them from a binary
 * stream. Upgrade data is kept in private ids and costs and is exposed only through the explicit
 * IProtoAssociatedWithCard members. Those ids are resolved through ProtoId.Proto each time a
 * property is read. Range and UX use an override stored on the spell when there is one, and
 * otherwise fall back to the linked Ability.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using UnityEngine;
using UnityEngine.Assertions;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Spell definition: cost, cooldown, range and upgrade path, loaded from the stream in a fixed
    /// field order.
    /// </summary>
    [ProtoDataCategoryName(ProtoDataCategories.Spells)]
    public sealed class ProtoSpell : ProtoBase, IProtoAssociatedWithCard, IPlayableProtoObject, IReferenceDamageTypes
    {
        /// <summary>
        /// Load does not set this, so it has to be assigned from outside.
        /// </summary>
        public ProtoCard AssociatedProtoCard { get; set; }


        public int Stars;
        public int TempleLevelToUpgrade;

        private ProtoId mUpgradeToId = ProtoId.Null;
        /// <summary>
        /// The raw id is exposed only through the interface; UpgradeTo below gives the resolved
        /// spell.
        /// </summary>
        ProtoId IProtoAssociatedWithCard.UpgradeToId { get { return mUpgradeToId; } }

        /// <summary>
        /// A direct cast, so a proto of another type throws here, while the resource properties
        /// below use as and return null instead.
        /// </summary>
        public ProtoSpell UpgradeTo { get { return (ProtoSpell) mUpgradeToId.Proto; } }

        private ProtoId mUpgradeResource1Id;

        ProtoResource IProtoAssociatedWithCard.UpgradeResource1
        {
            // Returns null when the id resolves to a proto that is not a ProtoResource.
            get { return mUpgradeResource1Id.Proto as ProtoResource; }
        }

        private ProtoId mUpgradeResource2Id;

        ProtoResource IProtoAssociatedWithCard.UpgradeResource2
        {
            get { return mUpgradeResource2Id.Proto as ProtoResource; }
        }

        private FixedPointNumber mUpgradeCost1;

        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource1Cost { get { return mUpgradeCost1; } }

        private FixedPointNumber mUpgradeCost2;
        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource2Cost { get { return mUpgradeCost2; } }

        int IProtoAssociatedWithCard.TempleLevelToUpgrade { get { return TempleLevelToUpgrade; } }

        public ProtoAbility Ability;
        /// <summary>
        /// The same Ability is the one played with the card through IPlayableProtoObject.
        /// </summary>
        ProtoAbility IPlayableProtoObject.PlayCardAbility { get { return Ability; } }

        private ProtoAbilityUx mAbilityUxOverride;

        public ProtoAbilityUx AbilityUx
        {
            // Uses the explicit override when set, otherwise the ability's own UX; null when
            // neither exists.
            get { return mAbilityUxOverride == null ? (Ability == null ? null : (ProtoAbilityUx) Ability.UxId.Proto) : mAbilityUxOverride; }
        }

        public ProtoId UxId;

        /// <summary>
        /// -1 means "use the ability's range"; only a positive value overrides it, so zero also
        /// falls back.
        /// </summary>
        private FixedPointNumber mMinRange = FixedPointNumber.NegativeOne;
        public FixedPointNumber MinRange
        {
            // Throws if Ability is null and no override range is set.
            get { return mMinRange.IsPositive ? mMinRange : Ability.MinRange; }
        }

        private FixedPointNumber mMaxRange = FixedPointNumber.NegativeOne;
        public FixedPointNumber MaxRange
        {
            // Uses the same fallback rule as MinRange. A stored -1 with an Ability max range of 6
            // gives 6, while a stored 4 gives 4.
            get { return mMaxRange.IsPositive ? mMaxRange : Ability.MaxRange; }
        }

        public BitVector32 DamageTypes = new BitVector32();

        /// <summary>
        /// Hands the same DamageTypes bits to IReferenceDamageTypes.
        /// </summary>
        BitVector32 IReferenceDamageTypes.DamageTypesReferenced { get { return DamageTypes; } }
        /// <summary>
        /// Mana cost per god id; DefaultManaCost is stored separately.
        /// </summary>
        public Dictionary<ProtoId, int> GodManaCost = new Dictionary<ProtoId, int>();

        /// <summary>
        /// These defaults hold only until Load overwrites them from the stream.
        /// </summary>
        public TimeSpan Cooldown = TimeSpan.FromSeconds(15.0);
        public TimeSpan Warmup = TimeSpan.FromSeconds(0.0);

        public FixedPointNumber EffectAmount;
        public FixedPointNumber EffectDuration;

        public ProtoId ShareThankRewardId;
        public int ShareScore;
        public int TokensToUpgrade;
        public int TokensGranted;

        public int DefaultManaCost;

        public override void Load(BinaryReader reader)
        {
            // Every read below must stay in the exact order of the data stream; moving one shifts
            // all later fields.
            base.Load(reader);
            UxId = reader.Read(default(ProtoId));
            Stars = reader.ReadPositiveInt32();
            mUpgradeToId = reader.Read(default(ProtoId));
            TempleLevelToUpgrade = reader.Read7BitEncodedInt32();
            DamageTypes = reader.Read(new BitVector32());
            // Ability and the UX override come back as resolved objects, while UxId and the
            // upgrade fields stay as ProtoId values.
            reader.ReadProtoRef(out Ability);
            reader.ReadProtoRef(out mAbilityUxOverride);
            // A stored -1 or 0 keeps the fallback to the ability's range.
            mMinRange = reader.Read(new FixedPointNumber());
            mMaxRange = reader.Read(new FixedPointNumber());
            // GodManaCost is replaced through out by the dictionary that was read, not merged into
            // the old one.
            reader.ReadDictionary(out GodManaCost);
            DefaultManaCost = reader.Read7BitEncodedInt32();
            Cooldown = reader.ReadTimeSpan();
            Warmup = reader.ReadTimeSpan();
            EffectAmount = reader.Read(new FixedPointNumber());
            EffectDuration = reader.Read(new FixedPointNumber());
            // The resources pair with the costs read after them: resource 1 with cost 1, resource
            // 2 with cost 2.
            mUpgradeResource1Id = reader.Read(default(ProtoId));
            mUpgradeResource2Id = reader.Read(default(ProtoId));
            mUpgradeCost1 = reader.Read(new FixedPointNumber());
            mUpgradeCost2 = reader.Read(new FixedPointNumber());
            ShareThankRewardId = reader.Read(default(ProtoId));
            ShareScore = reader.Read7BitEncodedInt32();
            TokensToUpgrade = reader.Read7BitEncodedInt32();
            TokensGranted = reader.Read7BitEncodedInt32();
        }
    }
}
