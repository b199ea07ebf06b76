/*
 * A value type that pairs a card prototype with its level-specific prototype (unit, building or
 * spell) and a star count. Around that pair it offers lookups, stat helpers, versioned binary
 * serialization, equality, hashing and ordering. Every constructor first resets the struct and
 * sets the stars, then resolves the protos, because SetProtos uses Stars to pick the prototype for
 * the level. Setting Stars later runs SetProtos again. Callers may pass either a card or an
 * associated proto, and SetProtos derives the other one. The unit and building accessors
 * cross-link, so a building reference can answer unit stats and a unit reference can answer
 * building stats.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    using EVVONEX.Core.Math;

    public struct RuntimeCardReference : IStreamSerializable, System.IComparable<RuntimeCardReference>
    {
        #region Public API

        public RuntimeCardReference(ProtoId protoId, int stars = 1)
        {
            // Assigning a fresh value zeroes every field. This satisfies the struct rule that all
            // fields are assigned before instance methods run.
            this = new RuntimeCardReference();
            // Stars must be set before SetProtos, because it resolves the per-level prototype from
            // Stars.
            this.InitializeStarsAndSkills(stars);
            this.SetProtos(protoId.Proto);
        }

        public RuntimeCardReference(ProtoBase proto, int stars = 1)
        {
            this = new RuntimeCardReference();
            this.InitializeStarsAndSkills(stars);
            this.SetProtos(proto);
        }

        /// <summary>
        /// Sets both protos directly from the instance data instead of calling SetProtos. The
        /// associated proto is therefore whatever cid reports, not one recomputed from the stars.
        /// </summary>
        public RuntimeCardReference(RTSCardInstanceData cid)
        {
            this = new RuntimeCardReference();
            this.mCardProto = (ProtoCard)cid.CardId.Proto;
            this.mAssociatedProto = cid.GetAssociatedProto();
            this.InitializeStarsAndSkills(cid.Stars);
        }

        /// <summary>
        /// Only the star count is taken from levelingData. Its protos are ignored in favour of
        /// proto.
        /// </summary>
        public RuntimeCardReference(ProtoBase proto, RuntimeCardReference levelingData)
        {
            this = new RuntimeCardReference();
            this.InitializeStarsAndSkills(levelingData.Stars);
            this.SetProtos(proto);
        }

        public ProtoCard CardProto
        {
            get
            {
                return this.mCardProto;
            }
        }

        public ProtoId Id
        {
            get
            {
                // Returns ProtoId.Null when no card is set, so callers need no null check.
                return this.mCardProto != null ? this.mCardProto.Id : ProtoId.Null;
            }
        }

        public ProtoBase AssociatedProto
        {
            get
            {
                return this.mAssociatedProto;
            }
        }

        /// <summary>
        /// Gives a 1-based position along the upgrade chain, starting at the base card. Each
        /// earlier card adds its star range plus one for the evolution, and then the stars above
        /// this card's MinStars are added. Example: a base card with stars 1–3 upgrades to this
        /// card (MinStars 1), and Stars is 2. That gives 1, then +2 = 3, then +1 = 4, then +1 = 5.
        /// CardProto must be non-null.
        /// </summary>
        public int ProgressionStep
        {
            get 
            {
                // CID based logic
                var currStep = 1;
                // With no BaseCardId the card is its own base, so the loop below is skipped.
                var currCard = this.CardProto.BaseCardId.IsNull ? (ProtoCard)this.CardProto : this.CardProto.BaseCardId.Proto as ProtoCard;     // get base card

                while (currCard != this.CardProto)
                {
                    currStep += (currCard.MaxStars - currCard.MinStars);    // account for star progression
                    currCard = currCard.UpgradeToId.Proto as ProtoCard;     // next upgrade

                    if (currCard != null)
                    {
                        currStep++;     // account for evolution from one card to next
                    }
                    else
                    {
                        // The chain ended before reaching this card, so the count stops at the
                        // cards already walked.
                        break;
                    }
                }
 
                // Adds this card's own star offset on top of the chain steps.
                currStep += (this.Stars - this.CardProto.MinStars);
                return currStep;
            }
        }

        public int Stars
        {
            get
            {
                return this.mStars;
            }

            set
            {
                // The value is truncated to a byte, so 256 becomes 0. SetProtos then re-derives
                // the associated proto for the new level. With no card set, this clears the
                // associated proto.
                this.mStars = (byte)value;
                this.SetProtos(this.CardProto);     // update protos to match new star level
            }
        }

        /// <summary>
        /// Goes through ProtoUnit, so a building reference reports the score of its unit. A spell
        /// is used next, and anything else yields 0.
        /// </summary>
        public int ShareScore
        {
            get
            {
                // Do not display share chips for non-consumables
                if (this.ProtoUnit != null)
                {
                    return this.ProtoUnit.ShareScore;
                }
                else if (this.ProtoSpell != null)
                {
                    return this.ProtoSpell.ShareScore;
                }

                return 0;
            }
        }

        public ProtoId ShareThankRewardId
        {
            get
            {
                // Do not display share Thank for non-consumables
                if (this.ProtoUnit != null)
                {
                    return this.ProtoUnit.ShareThankRewardId;
                }
                else if (this.ProtoSpell != null)
                {
                    return this.ProtoSpell.ShareThankRewardId;
                }

                return ProtoId.Null;
            }
        }

        /// <summary>
        /// A reference counts as null if it has no card, or if the card targets neither cells nor
        /// objects, is not fake and has no associated proto. A reference with a card can therefore
        /// still be null. IsNotNull below is the exact negation.
        /// </summary>
        public bool IsNull
        {
            get
            {
                return
                    this.mCardProto == null ||
                    !(this.mCardProto.TagBits[(int)ProtoCard.CardProtoTags.CardTargetsCells] ||
                        this.mCardProto.TagBits[(int)ProtoCard.CardProtoTags.CardTargetsObject] ||
                        this.mCardProto.IsFakeCard ||
                        this.mAssociatedProto != null);
            }
        }

        public bool IsNotNull
        {
            get
            {
                return
                    this.mCardProto != null &&
                    (this.mCardProto.TagBits[(int)ProtoCard.CardProtoTags.CardTargetsCells] ||
                        this.mCardProto.TagBits[(int)ProtoCard.CardProtoTags.CardTargetsObject] ||
                        this.mCardProto.IsFakeCard ||
                        this.mAssociatedProto != null);
            }
        }

        /// <summary>
        /// When the associated proto is a building, follows its UnitProtoId. The result is null if
        /// neither kind matches.
        /// </summary>
        public ProtoUnit ProtoUnit
        {
            get
            {
                ProtoUnit unitProto = this.AssociatedProto as ProtoUnit;
                if (unitProto == null)
                {
                    ProtoBuilding buildingProto = this.AssociatedProto as ProtoBuilding;
                    if (buildingProto != null)
                    {
                        unitProto = buildingProto.UnitProtoId.Proto as ProtoUnit;
                    }
                }

                return unitProto;
            }
        }

        /// <summary>
        /// The mirror of ProtoUnit: a unit resolves to the building named by its BuildingProtoId.
        /// </summary>
        public ProtoBuilding ProtoBuilding
        {
            get
            {
                ProtoBuilding buildingProto = this.AssociatedProto as ProtoBuilding;
                if (buildingProto == null)
                {
                    ProtoUnit unitProto = this.AssociatedProto as ProtoUnit;
                    if (unitProto != null)
                    {
                        buildingProto = unitProto.BuildingProtoId.Proto as ProtoBuilding;
                    }
                }

                return buildingProto;
            }
        }

        public ProtoSpell ProtoSpell
        {
            get
            {
                return this.AssociatedProto as ProtoSpell;
            }
        }

        /// <summary>
        /// A spell's own ability takes priority. Otherwise the card is asked for the ability at the
        /// current star level.
        /// </summary>
        public ProtoAbility ProtoAbility
        {
            get
            {
                ProtoSpell spell = this.AssociatedProto as ProtoSpell;
                if (spell != null)
                {
                    return spell.Ability;
                }

                if (this.CardProto != null)
                {
                    return this.CardProto.TryGetAbilityForLevel(this.Stars);
                }

                return null;
            }
        }

        public ProtoAbilityUx ProtoAbilityUx
        {
            get
            {
                // Gated on IsNotNull, so references that count as null get no UX even when a card
                // is set.
                return this.IsNotNull ? this.CardProto.TryGetSpellAbilityUxForLevel(this.Stars) : null;
            }
        }

        /// <summary>
        /// Picks the per-level UX object by card type and returns its decor icon. Returns the empty
        /// string when that level has no UX, and the card-level icon for other types. CardProto
        /// must be non-null.
        /// </summary>
        public string DecorIcon
        {
            get
            {
                switch (this.CardProto.Type)
                {
                case ProtoCard.CardProtoType.Building:
                    {
                        ProtoBuildingUx buildingUx = this.CardProto.TryGetBuildingUxForLevel(this.Stars);
                        if (buildingUx != null)
                        {
                            return buildingUx.DecorIcon;
                        }
                    }

                    break;

                case ProtoCard.CardProtoType.Unit:
                    {
                        ProtoUnitUx unitUx = this.CardProto.TryGetUnitUxForLevel(this.Stars);
                        if (unitUx != null)
                        {
                            return unitUx.DecorIcon;
                        }
                    }

                    break;

                case ProtoCard.CardProtoType.Spell:
                    {
                        ProtoSpellUx spellUx = this.CardProto.TryGetSpellUxForLevel(this.Stars);
                        if (spellUx != null)
                        {
                            return spellUx.DecorIcon;
                        }
                    }

                    break;

                default:
                    return this.CardProto.ProtoUx.CardDecorIcon;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup as DecorIcon, but returns the 3D decor prefab.
        /// </summary>
        public string DecorPrefab
        {
            get
            {
                switch (this.CardProto.Type)
                {
                case ProtoCard.CardProtoType.Building:
                    {
                        ProtoBuildingUx buildingUx = this.CardProto.TryGetBuildingUxForLevel(this.Stars);
                        if (buildingUx != null)
                        {
                            return buildingUx.Decor3DPrefab;
                        }
                    }

                    break;

                case ProtoCard.CardProtoType.Unit:
                    {
                        ProtoUnitUx unitUx = this.CardProto.TryGetUnitUxForLevel(this.Stars);
                        if (unitUx != null)
                        {
                            return unitUx.Decor3DPrefab;
                        }
                    }

                    break;

                case ProtoCard.CardProtoType.Spell:
                    {
                        ProtoSpellUx spellUx = this.CardProto.TryGetSpellUxForLevel(this.Stars);
                        if (spellUx != null)
                        {
                            return spellUx.Decor3DPrefab;
                        }
                    }

                    break;

                default:
                    return this.CardProto.ProtoUx.CardDecorIcon3d;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Example output: "[Knight KnightUnit 3 ]". It includes a trailing space before the
        /// bracket.
        /// </summary>
        public override string ToString()
        {
            if (this.mCardProto == null)
            {
                return "[NullRuntimeCardRef]";
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("[");

            if (this.CardProto != null)
            {
                builder.Append(this.CardProto.Name);
            }
            else
            {
                builder.Append("NullCard");
            }

            builder.Append(" ");

            if (this.AssociatedProto != null)
            {
                builder.Append(this.AssociatedProto.Name);
            }
            else
            {
                builder.Append("NullAssociatedProto");
            }

            builder.Append(" ");

            builder.Append(this.Stars);

            builder.Append(" ");
            builder.Append("]");
            return builder.ToString();
        }
        #endregion

        #region Internal Implementation               

        [Conditional("UNITY_EDITOR")]
        private void Validate()
        {
        }

        private void InitializeStarsAndSkills(int stars)
        {
            this.mStars = (byte)stars;
        }

        /// <summary>
        /// A card resolves its associated proto for the current Stars. Any other proto is kept as
        /// the associated proto, and its card is found through AssociatedProtoCard for a building,
        /// unit or spell. A null proto clears both fields.
        /// </summary>
        private void SetProtos(ProtoBase proto)
        {
            this.mCardProto = proto as ProtoCard;
            if (this.mCardProto != null)
            {
                this.mAssociatedProto = this.mCardProto.GetProtoForLvl(this.Stars);
            }
            else
            {
                this.mAssociatedProto = proto;

                ProtoBuilding building = proto as ProtoBuilding;
                if (building != null)
                {
                    this.mCardProto = building.AssociatedProtoCard;
                }
                else
                {
                    ProtoUnit unit = proto as ProtoUnit;
                    if (unit != null)
                    {
                        this.mCardProto = unit.AssociatedProtoCard;
                    }
                    else
                    {
                        ProtoSpell spell = proto as ProtoSpell;
                        if (spell != null)
                        {
                            this.mCardProto = spell.AssociatedProtoCard;
                        }
                    }
                }
            }
        }
        #endregion

        #region Convenience API

        /// <summary>
        /// Built from a null proto with zero stars, so both protos are null and it compares equal
        /// to a default-constructed value.
        /// </summary>
        public static RuntimeCardReference Null
        {
            get
            {
                return new RuntimeCardReference((ProtoBase)null, stars: 0);
            }
        }

        /// <summary>
        /// For a unit, the work speed is BaseAttackSpeed and the output is Damage. For a spell, the
        /// speed is fixed at one and the output is EffectAmount. Anything else gives
        /// WorkRateValues.Empty.
        /// </summary>
        public WorkRateValues WorkRate
        {
            get
            {
                ProtoUnit unit = this.ProtoUnit;
                if (unit != null)
                {
                    WorkRateValues workRate = WorkRateValues.Empty;
                    workRate.WorkSpeed = unit.BaseAttackSpeed;
                    workRate.WorkOutputPerSec = unit.Damage;
                    return workRate;
                }

                ProtoSpell spell = this.ProtoSpell;
                if (spell != null)
                {
                    WorkRateValues workRate = WorkRateValues.Empty;
                    workRate.WorkSpeed = FixedPointNumber.One;
                    workRate.WorkOutputPerSec = spell.EffectAmount;
                    return workRate;
                }

                return WorkRateValues.Empty;
            }
        }

        public FixedPointNumber Damage
        {
            get
            {
                ProtoUnit unit = this.ProtoUnit;
                if (unit != null)
                {
                    // For units this is BaseAttackSpeed times Damage, whereas DamagePerSecond
                    // below returns Damage alone.
                    return unit.BaseAttackSpeed * unit.Damage;
                }

                ProtoSpell spell = this.ProtoSpell;
                if (spell != null)
                {
                    return spell.EffectAmount;
                }

                return FixedPointNumber.Zero;
            }
        }

        public FixedPointNumber DamagePerSecond
        {
            get
            {
                ProtoUnit unit = this.ProtoUnit;
                return unit != null ? unit.Damage : FixedPointNumber.Zero;
            }
        }

        public FixedPointNumber MaxHP
        {
            get
            {
                ProtoUnit unit = this.ProtoUnit;
                return unit != null ? unit.Health : FixedPointNumber.Zero;
            }
        }

        /// <summary>
        /// Adds the god's percentage bonus for the building's resource. Example: rate 10 with a
        /// bonus of 0.5 gives 10 + 5 = 15. With no god, the base rate is returned.
        /// </summary>
        public FixedPointNumber GetProductionRate(ProtoGod currentGod)
        {
            ProtoBuilding building = this.ProtoBuilding;
            if (building == null)
            {
                return FixedPointNumber.Zero;
            }

            FixedPointNumber productionRate = building.ProductionRate;
            if (currentGod != null)
            {
                productionRate += productionRate * currentGod.GetBuilderResourceRateBonus(this.ProtoBuilding.ResourceId.Proto as ProtoResource);
            }

            return productionRate;
        }

        public FixedPointNumber ProductionCapacity
        {
            get
            {
                ProtoBuilding building = this.ProtoBuilding;
                return building != null ? building.ProductionCapacity : FixedPointNumber.Zero;
            }
        }

        public FixedPointNumber GetProductionDuration(ProtoGod currentGod)
        {
            ProtoBuilding building = this.ProtoBuilding;
            if (building == null)
            {
                return FixedPointNumber.Zero;
            }

            FixedPointNumber productionCapacity = building.ProductionCapacity;
            FixedPointNumber productionRate = building.ProductionRate;
            if (currentGod != null)
            {
                productionRate += productionRate * currentGod.GetBuilderResourceRateBonus(this.ProtoBuilding.ResourceId.Proto as ProtoResource);
            }

            // Dividing by 60×60 turns an hourly rate into a per-second one. The result is capacity
            // over that rate. Example: capacity 100 at 360 per hour gives 0.1 per second, so 1000.
            return productionCapacity / (productionRate / (FixedPointNumber.Sixty * FixedPointNumber.Sixty));
        }
        #endregion

        #region IStreamSerializable

        /// <summary>
        /// Writes the version, both proto refs and the stars, in the order that Load reads them.
        /// </summary>
        public void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(cVersion);

            writer.WriteProtoRef(this.mCardProto);
            writer.WriteProtoRef(this.mAssociatedProto);

            writer.WritePositiveInt32(this.mStars);
        }

        /// <summary>
        /// What is read depends on the stored version. Version 1 used 7-bit encoding, and versions
        /// 2 and later use positive ints, with older trailing fields read and dropped. For the
        /// current version 5 only the two refs and the stars are read. Version 0 reads nothing and
        /// leaves the fields as they were.
        /// </summary>
        public void Load(System.IO.BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                reader.ReadProtoRef(out this.mCardProto);
                reader.ReadProtoRef(out this.mAssociatedProto);
            }

            if (version == 1)
            {
                this.mStars = (byte)reader.Read7BitEncodedUInt32();
                reader.Read7BitEncodedUInt32();  // discard

                if (version < 5)
                {
                    reader.Read7BitEncodedUInt32();    // no more TotalHealth
                }

                // Version 1 data carries four more signed values, which are consumed to keep the
                // stream aligned.
                reader.Read7BitEncodedInt32();
                reader.Read7BitEncodedInt32();
                reader.Read7BitEncodedInt32();
                reader.Read7BitEncodedInt32();
            }

            if (version >= 2)
            {
                this.mStars = (byte)reader.ReadPositiveInt32();
                // True only for version 2.
                if (version < 3)
                {
                    reader.ReadPositiveInt32();  // discard
                }

                // Versions 2 to 4 carry one more value, which is dropped.
                if (version < 5)
                {
                    reader.ReadPositiveInt32();  // no more TotalHealth
                }

                // Version 2 also carries six trailing values, which are consumed and discarded.
                if (version < 3)
                {
                    reader.ReadPositiveInt32();
                    reader.ReadPositiveInt32();
                    reader.ReadPositiveInt32();
                    reader.ReadPositiveInt32();
                    reader.ReadPositiveInt32();
                    reader.ReadPositiveInt32();
                }
            }
        }

        #endregion

        #region Hashcode, Equality, IComparable
        /// <summary>
        /// Every reference that counts as null hashes to 0. Otherwise the card, the associated
        /// proto and the stars are mixed with the seed 17 and factor 29. A non-null result of 0
        /// triggers an assert, because that value is left to null references.
        /// </summary>
        public override int GetHashCode()
        {
            if (IsNull)
            {
                return 0;
            }

            int ret = 17;
            ret = (ret * 29) + mCardProto.GetHashCode();
            ret = (ret * 29) + (mAssociatedProto != null ? mAssociatedProto.GetHashCode() : 0);
            ret = (ret * 29) + mStars.GetHashCode();

            if (ret == 0)
                BFDebug.Assert("Non-null RuntimeCardReference calculated hash==0: {0}", this);

            return ret;
        }

        public override bool Equals(object obj)
        {
            // Boxed values of other types are never equal. A boxed RuntimeCardReference falls
            // through to the field-wise operator.
            return obj is RuntimeCardReference && this == (RuntimeCardReference)obj;
        }

        public bool Equals(RuntimeCardReference other)
        {
            return this == other;
        }

        /// <summary>
        /// References that count as null sort before all others, and two null ones compare equal.
        /// Otherwise ordering is by card id, then associated proto id, then stars.
        /// </summary>
        public int CompareTo(RuntimeCardReference other)
        {
            bool thisIsNull = IsNull;
            bool otherIsNull = other.IsNull;
            // First null always wins (same as null type always less... nothing is less than null!)
            if (thisIsNull)
            {
                if (otherIsNull)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else if (otherIsNull)
            {
                if (thisIsNull)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            if (mCardProto != other.mCardProto)
            {
                return mCardProto.Id.CompareTo(other.mCardProto.Id);
            }
            else if (mAssociatedProto != other.mAssociatedProto)
            {
                return mAssociatedProto.Id.CompareTo(other.mAssociatedProto.Id);
            }
            else if (mStars != other.mStars)
            {
                // The stars are bytes, so the difference lies within ±255 and cannot overflow.
                return mStars - other.mStars;
            }

            return 0;
        }

        public static bool operator ==(RuntimeCardReference lhs, RuntimeCardReference rhs)
        {
            // Compares the card, the associated proto and the stars field by field, so IsNull
            // plays no part here.
            return (lhs.mCardProto == rhs.mCardProto) && (lhs.mAssociatedProto == rhs.mAssociatedProto) && (lhs.mStars == rhs.mStars);
        }

        public static bool operator !=(RuntimeCardReference lhs, RuntimeCardReference rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// A single shared instance that forwards to CompareTo, Equals and GetHashCode. It gives
        /// sorted and hashed collections a comparer typed on this struct.
        /// </summary>
        public sealed class ComparerImpl : IComparer<RuntimeCardReference>, IEqualityComparer<RuntimeCardReference>

        {
            public static readonly ComparerImpl sInstance = new ComparerImpl();

            // IComparer<RuntimeCardReference>
            public int Compare(RuntimeCardReference x, RuntimeCardReference y)
            {
                return x.CompareTo(y);
            }

            // IEqualityComparer<RuntimeCardReference>
            public bool Equals(RuntimeCardReference x, RuntimeCardReference y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(RuntimeCardReference obj)
            {
                return obj.GetHashCode();
            }

        }

        public static ComparerImpl Comparer { get { return ComparerImpl.sInstance; } }

        #endregion

        #region Data
        private ProtoCard mCardProto;
        private ProtoBase mAssociatedProto;
        /// <summary>
        /// Stored as a byte, so the star range is 0–255.
        /// </summary>
        private byte mStars;
        /// <summary>
        /// Save always writes this version, and Load accepts it and every earlier one.
        /// </summary>
        private const ushort cVersion = 5;
        #endregion
    }
}
