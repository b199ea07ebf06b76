/*
 * ProtoCard is one card definition read from binary proto data, and it resolves which building,
 * unit, spell, ability or boost proto the card stands for at a given star level. Every level
 * lookup goes through GetProtoForLvl, which starts at AssociatedProto and follows UpgradeToId
 * links, one hop per level above 1. The TryGet*ForLevel helpers check TagBits before they cast
 * that result, and DecorIcon, DecorPrefab, IsTemple, GetCardType and the token methods are built
 * on those helpers. Cards are also chained to one another through BaseCardId and UpgradeToId, and
 * MinProgressionStep and GetRuntimeCardReferenceForProgressionStep convert between a flat
 * progression step and a card plus star level on that chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core.Math;
using UnityEngine;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Text;
using EVVONEX.Core.Localization;
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("cards")]
	public sealed partial class ProtoCard : ProtoBase
    {
		public const int cMaxCardLevel = 25;
		public const int cMaxEffects = 1;

		public ProtoCardUX ProtoUx
		{ 
			get
			{
				// This is a direct cast, so it throws InvalidCastException if UxId names a proto
				// that is not a ProtoCardUX. DecorIcon and DecorPrefab reach it for every Type
				// outside building, unit and spell.
				return (ProtoCardUX)UxId.Proto;
			}
		}
		// Properties
		public ProtoId UxId;
		public ProtoId BaseCardId;
		public ProtoId UpgradeToId;
		public int PromotionLevel = 1;
		/// <summary>
		/// MinStars..MaxStars is the star range this card covers. The progression step methods
		/// count each card's span from these two fields.
		/// </summary>
		public int MaxStars;
		public int MinStars;
		public bool CanSell = true;
		public bool CooldownOnDeath = false;
		public int ResourceValue;
		public int DuplicateBuyCost;
		public int FirstBuyCost;
		public int MaxGiftableToIndividual;
		/// <summary>
		/// Bits are indexed by (int)Tags values. The Is*Card properties below test combinations of
		/// these bits, not Type.
		/// </summary>
		public BitVector32 TagBits;
		public CardProtoType Type;
		public ProtoId AssociatedProtoId;
		public bool IsPinnedGodCard;
		public bool Hidden;
		public bool Removable = true;
		public ProtoId Category;
		public ProtoId IndividualBuildLimit;
		public ProtoId LimitCategory;
		public ProtoId Rarity;
		public int BaseDurability;
		public bool IsConsumable;
		public bool InvokeOnClick;
		public int DeployLimit = -1;
		public string statId = string.Empty;
		/// <summary>
		/// A non-empty value makes IsGodExclusive true.
		/// </summary>
		private string mGodExclusiveTo = string.Empty;
		public List<ProtoId> Skills = new List<ProtoId>();

		public ProtoCard() { }

		public bool IsGift { get { return Type == ProtoCard.CardProtoType.CardGift || Type == ProtoCard.CardProtoType.ResourceGift; } }

		/// <summary>
		/// The step is counted from the start of the chain. It begins at the base card (or at this
		/// card when BaseCardId is null, which returns 1) and walks UpgradeToId until it reaches
		/// this card. Example: the base covers stars 1..3 and this card follows it, so 1 + (3-1) =
		/// 3, then +1 for the hop, which gives 4.
		/// </summary>
		public int MinProgressionStep
		{
			get
			{
				int stepOffset = 1;
				ProtoCard card = BaseCardId.IsNull
									? this	// If this card doesn't have a base ProtoID, then it is the base.
									: BaseCardId.Proto as ProtoCard;	// Use the base card ProtoID as the base.

				// This loop has a fail safe of 'card == this' since if the minstar progression goes awry then
				//  this loop will endlessly iterate.
				while (card != this)
				{
					// Adds the star span of a card that comes before this one in the chain.
					stepOffset += (card.MaxStars - card.MinStars);
					card = card.UpgradeToId.Proto as ProtoCard;
					if (card == null)
					{
						break;
					}
					else
					{
						// Each hop to a later card adds one more step, on top of the spans already
						// added.
						stepOffset += 1;
					}					
				}

				return stepOffset;
			}
		}

		/// <summary>
		/// Orders, compares and hashes Tags by their underlying int value. The subtraction cannot
		/// overflow, because the enum runs only from -1 to cMaxCount.
		/// </summary>
		public sealed class TagsComparerImpl : IComparer<Tags>, IEqualityComparer<Tags>
		{
			public int Compare(Tags x, Tags y)
			{
				return (int)x - (int)y;
			}

			public bool Equals(Tags x, Tags y)
			{
				return x == y;
			}

			public int GetHashCode(Tags obj)
			{
				return obj.GetHashCode();
			}

			public static readonly TagsComparerImpl sInstance = new TagsComparerImpl();
		}

		public static TagsComparerImpl TagsComparer
		{
			get { return TagsComparerImpl.sInstance; }
		}


		/// <summary>
		/// Type is read as a raw int in Load and cast without a range check. Any value outside the
		/// building, unit and spell cases takes the default branch in DecorIcon and DecorPrefab.
		/// </summary>
		public enum CardProtoType : int
		{
			NoProto,
			Building,
			Unit,
			Spell,
			Card,
			Boost,
			Resource,
			ResourceGift,
			CardGift,
		}

	    /// <summary>
	    /// Members from building to unitdeployspell are bit positions in TagBits. Invalid and
	    /// cMaxCount are not bits. GetProtoCardDefiningTag returns cMaxCount when a card has none
	    /// of its defining tags.
	    /// </summary>
	    public enum Tags : int
	    {
		    Invalid = -1,
		    building, unit, spell, material, myth, boost, resource,
            stars, flare, fake, unitdeployspell, cMaxCount
	    }

		public static int StarUpCost (int star)
		{
			return 0;
		}

		/// <summary>
		/// For building, unit and spell types, this reads the decor icon of the level proto's UX at
		/// MinStars. Those lookups are gated by TagBits, so a card whose Type and tags disagree
		/// gets an empty string here.
		/// </summary>
		public string DecorIcon
		{
			get
			{
				switch (Type)
				{
					case CardProtoType.Building:
					{
						ProtoBuildingUx buildingUX = TryGetBuildingUxForLevel(MinStars);
						if (buildingUX != null)
						{
							return buildingUX.DecorIcon;
						}
						break;
					}
					case CardProtoType.Unit:
					{
						ProtoUnitUx unitUX = TryGetUnitUxForLevel(MinStars);
						if (unitUX != null)
						{
							return unitUX.DecorIcon;
						}
						break;
					}
					case CardProtoType.Spell:
					{
						ProtoSpellUx spellUX = TryGetSpellUxForLevel(MinStars);
						if (spellUX != null)
						{
							return spellUX.DecorIcon;
						}
						break;
					}
					default:
					{
						return ProtoUx.CardDecorIcon;
					}
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Same selection as DecorIcon, but it returns 3D prefab names and falls back to the card
		/// UX's CardDecorIcon3d.
		/// </summary>
		public string DecorPrefab
		{
			get
			{
				switch (Type)
				{
					case CardProtoType.Building:
					{
						ProtoBuildingUx buildingUX = TryGetBuildingUxForLevel(MinStars);
						if (buildingUX != null)
						{
							return buildingUX.Decor3DPrefab;
						}
						break;
					}
					case CardProtoType.Unit:
					{
						ProtoUnitUx unitUX = TryGetUnitUxForLevel(MinStars);
						if (unitUX != null)
						{
							return unitUX.Decor3DPrefab;
						}
						break;
					}
					case CardProtoType.Spell:
					{
						ProtoSpellUx spellUX = TryGetSpellUxForLevel(MinStars);
						if (spellUX != null)
						{
							return spellUX.Decor3DPrefab;
						}
						break;
					}
					default:
					{
						return ProtoUx.CardDecorIcon3d;
					}
				}

				return string.Empty;
			}
		}

		public bool IsGodExclusive{ get { return !String.IsNullOrEmpty(mGodExclusiveTo); } }
        public string GodExclusiveTo { get { return mGodExclusiveTo; } }
		public bool IsMaterial{ get { return this.TagBits[(int)Tags.material];} }  
		public bool IsBuildingCard { get { return this.TagBits[(int)Tags.building]; } }  
		/// <summary>
		/// The unit and spell bits split three ways. Unit alone is an old unit card, unit plus
		/// spell is a unit card, and spell alone is a spell card.
		/// </summary>
		public bool IsOldUnitCard { get { return this.TagBits[(int)Tags.unit] && !this.TagBits[(int)Tags.spell]; } }
		public bool IsUnitCard { get { return this.TagBits[(int)Tags.unit] && this.TagBits[(int)Tags.spell]; } }
		public bool IsSpellCard { get { return this.TagBits[(int)Tags.spell] && !this.TagBits[(int)Tags.unit]; } }
		public bool IsBoostCard { get { return this.TagBits[(int)Tags.boost]; } }
		public bool IsFakeCard { get { return this.TagBits[(int)Tags.fake]; } }
		public bool IsFlareCard { get { return this.TagBits[(int)Tags.flare]; }}
		/// <summary>
		/// This and the two storage checks below look only at the level-1 proto. They return false
		/// when the card has no such proto.
		/// </summary>
		public bool IsTemple { get { ProtoUnit unit = this.TryGetUnitForLevel(1); if (null != unit) { return unit.Tags[ProtoUnitTag.Headquarters]; } return false; } }
		public bool IsGoldStorage { get { ProtoBuilding building = this.TryGetBuildingForLevel(1); if (null != building) { return building.IsGoldResourceStorage; } return false; } }
		public bool IsWoodStorage { get { ProtoBuilding building1 = this.TryGetBuildingForLevel(1); if (null != building1) { return building1.IsWoodResourceStorage; } return false; } }

		/// <summary>
		/// skill indexes into Skills. An index at or past the end, or an entry that is not a
		/// ProtoSkill, yields 0. Otherwise the level comes from that skill's own table for the
		/// given progression step.
		/// </summary>
		public int GetSkillLevel(int skill, int progressionStep)
		{
			if (this.Skills.Count <= skill)
			{
				return 0;
			}

			var protoSkill = this.Skills[skill].Proto as ProtoSkill;
			if (protoSkill == null)
			{
				return 0;
			}

			return protoSkill.GetSkillLevel(progressionStep);	
		}

		public bool IsStarCard { get { return this.TagBits[(int)Tags.stars]; }}

		/// <summary>
		/// The order of checks matters. Any spell-tagged consumable counts as consumable first,
		/// even if it also carries the unit tag. Buildings split into wall, defense or econ by the
		/// level-1 unit's Defense tag. A building with no level-1 proto or no linked unit falls
		/// through to other.
		/// </summary>
		public statCategory GetCardType()
		{
			if (this.IsConsumable && TagBits[(int)Tags.spell]) { return statCategory.consumable; }

			if (this.IsUnitCard) { return statCategory.attack; }
			if (this.IsSpellCard) { return statCategory.spell; }
			if (this.IsBuildingCard)
			{
				var building = TryGetBuildingForLevel(1);
				if (building != null)
				{
					if (building.IsWall)
					{
 						return statCategory.wall; 
					}
					else
												   {
						var unit = building.UnitProtoId.Proto as ProtoUnit;
						if (unit != null)
						{
							return unit.Tags[ProtoUnitTag.Defense] ? statCategory.defense : statCategory.econ;
						}
					}
						
				}
			}
			return statCategory.other;
		}

		public ProtoBase AssociatedProto
		{
			get
			{
				if (this.AssociatedProtoId.IsNotNull)
				{
					return this.AssociatedProtoId.Proto;
				}

				return null;
			}
		}

		/// <summary>
		/// Returns null when there is no associated proto or it is not a ProtoResource.
		/// </summary>
		public ProtoResource GetProtoResource()
		{
			return this.AssociatedProto as ProtoResource;
		}

		/// <summary>
		/// A positive TokensToUpgrade on the level proto wins, checked as building, then unit, then
		/// spell. Otherwise the result is 2^(level-1): level 4 gives 8, and level 0 gives Pow 0.5,
		/// truncated to 0.
		/// </summary>
		public int GetTokensForLevel(int level)
		{
			ProtoBase protoBase = GetProtoForLvl(level);
			ProtoBuilding building = protoBase as ProtoBuilding;
			if (null != building && building.TokensToUpgrade > 0)
			{
				return building.TokensToUpgrade;
			}
			ProtoUnit unit = protoBase as ProtoUnit;
			if (null != unit && unit.TokensToUpgrade > 0)
			{
				return unit.TokensToUpgrade;
			}
			ProtoSpell spell = protoBase as ProtoSpell;
			if (null != spell && spell.TokensToUpgrade > 0)
			{
				return spell.TokensToUpgrade;
			}

			// default to the old formula
			return (int)Math.Pow(2, level-1);
		}

		/// <summary>
		/// Uses a positive TokensGranted from the level proto. Otherwise it falls back to
		/// GetTokensForLevel, which may still use TokensToUpgrade before the power-of-two formula.
		/// </summary>
		public int GetTokensToGrantForLevel(int level)
		{
			ProtoBase protoBase = GetProtoForLvl(level);
			ProtoBuilding building = protoBase as ProtoBuilding;
			if (null != building && building.TokensGranted > 0)
			{
				return building.TokensGranted;
			}
			ProtoUnit unit = protoBase as ProtoUnit;
			if (null != unit && unit.TokensGranted > 0)
			{
				return unit.TokensGranted;
			}
			ProtoSpell spell = protoBase as ProtoSpell;
			if (null != spell && spell.TokensGranted > 0)
			{
				return spell.TokensGranted;
			}

			return GetTokensForLevel(level);
		}

		/// <summary>
		/// this function uses the same formula as the function for Token creation in migration.cs for getting new tokens from an existing card
		/// </summary>
		/// <param name="level"></param>
		/// <returns></returns>
		public int GetTokensToGrantMigration(int level)
		{
			return (int)Math.Pow(2, level-1);
		}

        /// <summary>
        /// Starts from the associated proto and makes level-1 hops along UpgradeToId, so level 3
        /// makes two hops and level 1 or lower makes none. If the chain ends early, the last proto
        /// is returned. A level above MaxStars only logs a warning and continues.
        /// </summary>
        public ProtoBase GetProtoForLvl(int level)
        {
            if (level > this.MaxStars)
            {
                Log.Warning("Attempting to get a proto with level above max level: " + this.Name);
            }

            ProtoBase associatedProto = this.AssociatedProto;

			if (associatedProto == null)
            {
                return null;
            }

			IProtoAssociatedWithCard eventuallyLevelledProto = associatedProto as IProtoAssociatedWithCard;

			// Only protos that expose UpgradeToId through IProtoAssociatedWithCard can be
			// levelled. Any other associated proto gives null.
			if (eventuallyLevelledProto == null) 
			{
				return null;
			}

			for ( int i = 1; i < level; i ++ ) 
			{
				if ( eventuallyLevelledProto.UpgradeToId.IsNull ) 
				{
					break;
				}

				eventuallyLevelledProto = (IProtoAssociatedWithCard)eventuallyLevelledProto.UpgradeToId.Proto;
			}	

			return ( ProtoBase )eventuallyLevelledProto;
        }

        public RuntimeCardReference GetRuntimeCardReferenceForProgressionStep(int progressionStep)
        {
            // Early out if this is the base card or if the requested progression step is less than this base star level
            if (this.UpgradeToId.IsNull || progressionStep <= this.MaxStars - this.MinStars + 1)
            {
                // With no upgrade card, any step maps onto this card: MinStars 1 and step 3 give
                // star 3. The result is not clamped to MaxStars.
                return new RuntimeCardReference(this.Id, this.MinStars + (progressionStep - 1));
            }

            // If we've hit this point, the requested progression step is beyond the base star level
            //  so we iterate down the star upgrade list until we find the correct card.
            ProtoCard nextCard = this.UpgradeToId.Proto as ProtoCard;
            // Steps already consumed. The base card covers its span plus one, for example 3 steps
            // for stars 1..3.
            int runningStepness = this.MaxStars - this.MinStars + 1;

            // If the next card is null then the progression step was beyond the card progression (shouldn't be possible)
            while (nextCard != null &&
                    progressionStep - runningStepness > 0)
            {
                // If there is a match to the card we found it so return it as a runtime reference
                if (progressionStep - runningStepness <= nextCard.MaxStars - nextCard.MinStars)
                {
                    // Example: the base covers 1..3, and the next card covers 4..6. Step 5 leaves
                    // 5-3 = 2, which is within 6-4, so the result is the next card at star 2+4 =
                    // 6.
                    return new RuntimeCardReference(nextCard.Id, progressionStep - runningStepness + nextCard.MinStars);
                }

                // A later card that was passed over adds MaxStars - MinStars, without the +1 that
                // the base card contributed.
                runningStepness += nextCard.MaxStars - nextCard.MinStars;
                nextCard = nextCard.UpgradeToId.Proto as ProtoCard;
            }

            // If we passed the while condition without returning within that block then something is wrong, return null
            return RuntimeCardReference.Null;
        }

		/// <summary>
		/// Non-building cards get null. For a building-tagged card, the cast throws if the level
		/// proto is not a ProtoBuilding.
		/// </summary>
		public ProtoBuilding TryGetBuildingForLevel(int level)
		{
			if (IsBuildingCard)
			{
				return (ProtoBuilding)GetProtoForLvl(level);
			}
			return null;
		}

		public ProtoBuildingUx TryGetBuildingUxForLevel(int level)
		{
			ProtoBuilding building = TryGetBuildingForLevel(level);
			if (null == building)
			{
				return null;
			}
			return (ProtoBuildingUx)building.UxId.Proto;
		}

		/// <summary>
		/// Old unit and unit cards cast the level proto itself. Building cards return the unit
		/// named by the building's UnitProtoId. Any other card gets null.
		/// </summary>
		public ProtoUnit TryGetUnitForLevel(int level)
		{
			if (IsOldUnitCard)
			{
				return (ProtoUnit)GetProtoForLvl(level);
			}
			else if (IsUnitCard)
			{
				ProtoBase proto = GetProtoForLvl(level);
				ProtoUnit unit = (ProtoUnit)proto;
				return unit;
			}
			else if (IsBuildingCard)
			{
				ProtoBase proto = GetProtoForLvl(level);
				ProtoBuilding building = (ProtoBuilding)proto;
				if (null == building)
				{
					return null;
				}
				ProtoUnit unit = building.UnitProtoId.Proto as ProtoUnit;
				return unit;
			}
			return null;
		}

		public ProtoUnitUx TryGetUnitUxForLevel(int level)
		{
			ProtoUnit unit = TryGetUnitForLevel(level);
			if (null == unit)
			{
				return null;
			}
			return (ProtoUnitUx)unit.UxId.Proto;
		}

		public ProtoSpellUx TryGetSpellUxForLevel(int level)
		{
			ProtoSpell spell = TryGetSpellForLevel(level);
			if (null == spell)
			{
				return null;
			}
			return (ProtoSpellUx)spell.UxId.Proto;
		}

		/// <summary>
		/// There is no tag check here. A unit proto yields its SummonAbility, and a spell proto
		/// yields its Ability. Anything else gives null.
		/// </summary>
		public ProtoAbility TryGetAbilityForLevel(int level)
		{
			ProtoBase proto = GetProtoForLvl(level);
			ProtoUnit unit = proto as ProtoUnit;
			if (null != unit)
			{
				return unit.SummonAbility;
			}

			ProtoSpell spell = proto as ProtoSpell;
			if (null == spell || null == spell.Ability)
			{
				return null;
			}

			return spell.Ability;
		}

		public ProtoAbilityUx TryGetAbilityUxForLevel(int level)
		{
			ProtoAbility ability = TryGetAbilityForLevel(level);
			if (null == ability)
			{
				return null;
			}
			return (ProtoAbilityUx)ability.UxId.Proto;
		}

		public ProtoSpell TryGetSpellForLevel(int level)
		{
			if (IsSpellCard)
			{
				ProtoBase proto = GetProtoForLvl(level);
				return (ProtoSpell)proto;
			}
			return null;
		}

		/// <summary>
		/// A spell-tagged card may link to a unit proto, so the unit branch is tried before the
		/// spell cast.
		/// </summary>
		public ProtoAbilityUx TryGetSpellAbilityUxForLevel(int level)
		{
			if (IsSpellCard)
			{
				ProtoBase proto = GetProtoForLvl(level);

				ProtoUnit unit = proto as ProtoUnit;
				if (null != unit && null != unit.SummonAbility)
				{
					// some ST spells are unit cards ("deployable spell" units)
					return (ProtoAbilityUx)unit.SummonAbility.UxId.Proto;
				}

				ProtoSpell spell = (ProtoSpell)proto;
				if (null != spell)
				{
					return spell.AbilityUx;
				}
			}
			return null;
		}

		/// <summary>
		/// Applies only when the boost tag is set and TagBits.Cardinality is 1.
		/// </summary>
		public ProtoEconomicBoost TryGetBoostForLevel(int level)
		{
			if (IsBoostCard && 1 == TagBits.Cardinality)
			{
				ProtoBase proto = GetProtoForLvl(level);
				return (ProtoEconomicBoost)proto;
			}
			return null;
		}

		/// <summary>
		/// Priority is building, then unit, then spell, then stars, then resource. A card carrying
		/// both unit and spell tags therefore reports unit.
		/// </summary>
		public Tags GetProtoCardDefiningTag()
		{
			if (this.TagBits[(int)Tags.building])
			{
				return Tags.building;
			}
			else if (this.TagBits[(int)Tags.unit])
			{
				return Tags.unit;
			}
			else if (this.TagBits[(int)Tags.spell])
			{
				return Tags.spell;
			}
			else if (this.TagBits[(int)Tags.stars])
			{
				return Tags.stars;
			}
			else if (this.TagBits[(int)Tags.resource])
			{
				return Tags.resource;
			}
			else
			{
				AppDebug.LogError("This card is invalid!");
				return Tags.cMaxCount;
			}
		}

		/// <summary>
		/// Result set of GetCardType.
		/// </summary>
		public enum statCategory
		{
			attack,
			spell,
			defense,
			wall,
            econ,
           consumable,
            other
        }

		public ProtoId UnlockedAtLeaderboardTier = ProtoId.Null;

        /// <summary>
        /// Fields are read strictly in the stored order after base.Load. PromotionLevel is the one
        /// field that is not read, so it keeps its initializer of 1.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

			this.UxId = reader.Read<ProtoId>();
			this.MaxStars = reader.ReadPositiveInt32();
			this.MinStars = reader.ReadPositiveInt32();
			this.CanSell = reader.ReadBoolean();
			this.ResourceValue = reader.Read7BitEncodedInt32();
			this.TagBits = reader.Read<BitVector32>();
			this.mGodExclusiveTo = reader.ReadString();
			this.IsPinnedGodCard = reader.ReadBoolean();
            this.UnlockedAtLeaderboardTier = reader.Read<ProtoId>();
            this.BaseDurability = reader.Read7BitEncodedInt32();
            this.IsConsumable = reader.ReadBoolean();
			this.InvokeOnClick = reader.ReadBoolean();
			this.Category = reader.Read<ProtoId>();
			this.DeployLimit = reader.Read7BitEncodedInt32();
            this.Skills = reader.ReadList<ProtoId>();
            this.Rarity = reader.Read<ProtoId>();
			this.BaseCardId = reader.Read<ProtoId>();
			this.UpgradeToId = reader.Read<ProtoId>();
			this.DuplicateBuyCost = reader.Read7BitEncodedInt32();
		
			this.FirstBuyCost = reader.Read7BitEncodedInt32();
			this.statId = reader.ReadString();
			this.Type = (CardProtoType)reader.Read7BitEncodedInt32();
			this.AssociatedProtoId = reader.Read<ProtoId>();
            this.Hidden = reader.ReadBoolean();
			this.Removable = reader.ReadBoolean();
			this.IndividualBuildLimit = reader.Read<ProtoId>();
			this.MaxGiftableToIndividual = reader.Read7BitEncodedInt32();
			this.LimitCategory = reader.Read<ProtoId>();
			this.CooldownOnDeath = reader.ReadBoolean();
		}
	}

	/// <summary>
	/// Because of the Conditional attributes, uses of this attribute stay in metadata only when
	/// UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	[Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
	public sealed class ProtoCardReferenceAttribute : ProtoDataReferenceAttribute
	{
		public ProtoCardReferenceAttribute() : base()
		{

		}
	}


}
