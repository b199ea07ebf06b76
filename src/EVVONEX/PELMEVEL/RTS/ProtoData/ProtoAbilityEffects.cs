/*
 * Holds the saved settings for each kind of ability effect and turns them into runtime effects.
 * Each class extends ProtoAbilityEffect. Save writes the base fields first and then the class's
 * own fields in a fixed order, and Load reads them back in exactly that order. The stream carries
 * no field tags, so the two methods must stay in step. CreateRuntimeEffect pairs the owning
 * RTSAbility with this proto to build the matching runtime effect. The damage effect also provides
 * a static helper that replaces a zero damage value with one taken from cached card data.
 */
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	using Core;
	using Core.Math;
	using Core.Collections;

	#region FireDamage Effect
	public sealed class ProtoAbilityFireDamageEffect : ProtoAbilityEffect
	{
		/// <summary>
		/// When Load is never called, the defaults are One for StartFireChance and Zero for
		/// ExtendFireAmount.
		/// </summary>
		public FixedPointNumber StartFireChance = FixedPointNumber.One;
		public FixedPointNumber ExtendFireAmount = FixedPointNumber.Zero;
		
		public ProtoAbilityFireDamageEffect() {}
		
		/// <summary>
		/// The base fields come first in the stream, so the two fixed-point values follow whatever
		/// base.Save writes.
		/// </summary>
		public override void Save(BinaryWriter writer)
		{
			base.Save (writer);
			writer.Write(StartFireChance);
			writer.Write(ExtendFireAmount);
		}
		
		public override void Load(BinaryReader reader)
		{
			base.Load (reader);
			// This must read the fields in the order Save wrote them: StartFireChance, then
			// ExtendFireAmount.
			StartFireChance = reader.Read<FixedPointNumber>();
			ExtendFireAmount = reader.Read<FixedPointNumber>();
		}
		
		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			// The runtime effect gets this proto instance itself, so it reads these field values
			// rather than holding its own copies.
			return new FireDamageUnitEffect(owner, this);
		}
	};
	#endregion

	#region AddArmor Effect

	public sealed class ProtoAbilityAddArmorEffect : ProtoAbilityEffect
	{
		public BitVector64 UnitTags;

		public bool AmountIsPercent;

		public ProtoAbilityAddArmorEffect() {}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);

			writer.Write(UnitTags);
			// AmountIsPercent goes into the stream as a single boolean after the 64-bit tag set,
			// and Load reads it back in that order.
			writer.Write(AmountIsPercent);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);

			UnitTags = reader.Read<BitVector64>();
			AmountIsPercent = reader.ReadBoolean();
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new AddArmorEffect(owner, this);
		}
	};
	#endregion

	#region AddMana Effect
	/// <summary>
	/// This class has no fields of its own, so its stream layout is just the base layout. Adding a
	/// field here means extending Save and Load together.
	/// </summary>
	public sealed class ProtoAbilityAddManaEffect : ProtoAbilityEffect
	{
		public ProtoAbilityAddManaEffect() {}
		
		public override void Save(BinaryWriter writer)
		{
			base.Save (writer);
		}
		
		public override void Load(BinaryReader reader)
		{
			base.Load (reader);
		}
		
		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new AddManaEffect(owner, this);
		}
	};
	#endregion

	#region AddTime Effect
	/// <summary>
	/// Like the AddMana proto, this class only passes Save and Load through to the base, and its
	/// type alone picks AddTimeEffect.
	/// </summary>
	public sealed class ProtoAbilityAddTimeEffect : ProtoAbilityEffect
	{
		public ProtoAbilityAddTimeEffect() {}
		
		public override void Save(BinaryWriter writer)
		{
			base.Save (writer);
		}
		
		public override void Load(BinaryReader reader)
		{
			base.Load (reader);
		}
		
		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new AddTimeEffect(owner, this);
		}
	};
	#endregion

	#region AttackScaledByDamageEffect Effect
	public sealed class ProtoAbilityAttackScaledByDamageEffect : ProtoAbilityEffect
	{
		/// <summary>
		/// This defaults to One when the proto is built but not loaded.
		/// </summary>
		public FixedPointNumber AttackPercentAtFullDamage = FixedPointNumber.One;

		public ProtoAbilityAttackScaledByDamageEffect() {}

		public override void Save(BinaryWriter writer)
		{
			base.Save (writer);

			writer.Write(AttackPercentAtFullDamage);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load (reader);
			AttackPercentAtFullDamage = reader.Read<FixedPointNumber>();
		}
		
		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new AttackScaledByDamageEffect(owner, this);
		}
	};
	#endregion

	#region ChainLightning Effect
	public sealed class ProtoAbilityChainLightningEffect : ProtoAbilityEffect
	{
		public enum ChainModeType
		{
			Normal,
			OnUnitKilled
		};

		/// <summary>
		/// ChainLimit starts at this sentinel value. Save and Load pass ChainLimit through the
		/// NoneOrPositive writer and reader pair rather than a plain Int32.
		/// </summary>
		public const int cUnlimitedChainLength = -1;

		public FixedPointNumber Delay;
		public int ChainLimit = cUnlimitedChainLength;
		public FixedPointNumber ChainDistance;
		public FixedPointNumber ChainModify;
		public BitVector64 UnitTags;
		public FixedPointNumber ChainProjectileSpeed;
		public ChainModeType ChainMode;
		public bool ChainModifyIsAppliedOnFirstHit;

		public ProtoAbilityChainLightningEffect() {}

		/// <summary>
		/// The write order differs from the order the fields are declared in. ChainLimit, ChainMode
		/// and the first-hit flag come after the fixed-point values and tags, and Load mirrors this
		/// order exactly.
		/// </summary>
		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			
			writer.Write(Delay);
			writer.Write(ChainDistance);
			writer.Write(ChainModify);
			writer.Write(UnitTags);
			writer.Write(ChainProjectileSpeed);
			writer.WriteNoneOrPositiveInt32(ChainLimit);
			// Load casts the stored number straight back to ChainModeType. This makes the order of
			// the enum members part of the saved format, so swapping Normal and OnUnitKilled would
			// change what existing data means.
			writer.Write7BitEncodedUInt32((uint)ChainMode);
			writer.Write(ChainModifyIsAppliedOnFirstHit);
		}
		
		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			Delay = reader.Read<FixedPointNumber>();
			ChainDistance = reader.Read<FixedPointNumber>();
			ChainModify = reader.Read<FixedPointNumber>();
			UnitTags = reader.Read<BitVector64>();
			ChainProjectileSpeed = reader.Read<FixedPointNumber>();
			ChainLimit = reader.ReadNoneOrPositiveInt32();
			ChainMode = (ChainModeType)reader.Read7BitEncodedUInt32();
			ChainModifyIsAppliedOnFirstHit = reader.ReadBoolean();
		}
		
		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new RTSChainLightningEffect(owner, this);
		}
	};
	#endregion

	#region ChangeBehavior Effect
	public sealed class ProtoAbilityChangeBehaviorEffect : ProtoAbilityEffect
	{
		/// <summary>
		/// When Load is never called, this stays ProtoId.Null.
		/// </summary>
		public ProtoId BehaviorId = ProtoId.Null;

		public ProtoAbilityChangeBehaviorEffect() {}
		
		public override void Save(BinaryWriter writer)
		{
			base.Save (writer);
			writer.Write(BehaviorId);
		}
		
		public override void Load(BinaryReader reader)
		{
			base.Load (reader);
			BehaviorId = reader.Read<ProtoId>();
		}
		
		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new ChangeBehaviorEffect(owner, this);
		}
	};
	#endregion

	#region ChangeAbilityEntry Effect
	public sealed class ProtoAbilityChangeAbilityEntryEffect : ProtoAbilityEffect
	{
		/// <summary>
		/// Editable enum for changing-ability operations that can be done in the effect.
		/// </summary>
		public enum ChangeOperation
		{
			/// <summary>
			/// Add an ability entry configured from this effect's owning ability.
			/// </summary>
			Add,

			/// <summary>
			/// Remove an ability entry from this proto unit
			/// </summary>
			Remove
		};


		public ProtoId AbilityId = ProtoId.Null;

		public ChangeOperation Operation;

		public BitVector64 UnitTags;

		public ProtoAbility Ability
		{
			// This is a direct cast on the Proto that AbilityId resolves to, so a proto of some
			// other type throws InvalidCastException instead of giving null.
			get { return (ProtoAbility) this.AbilityId.Proto; }
		}

		public ProtoAbilityChangeAbilityEntryEffect() {}
		
		public override void Save(BinaryWriter writer)
		{
			base.Save (writer);
			writer.Write(AbilityId);
			// The Operation is stored as its enum number and cast back on Load. Add and Remove
			// must keep their positions for saved data to read back correctly.
			writer.Write7BitEncodedUInt32((uint)Operation);
			writer.Write(UnitTags);
		}
		
		public override void Load(BinaryReader reader)
		{
			base.Load (reader);
			AbilityId = reader.Read<ProtoId>();
			this.Operation = (ChangeOperation)reader.Read7BitEncodedUInt32();
			this.UnitTags = reader.Read<BitVector64>(this.UnitTags);
		}
		
		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new ChangeAbilityEntryEffect(owner, this);
		}
	};
	#endregion

	#region ChangeUX Effect
	public sealed class ProtoAbilityChangeUXEffect : ProtoAbilityEffect
	{
		public BitVector64 UnitTags;

		public ProtoId UxId = ProtoId.Null;

		public ProtoAbilityChangeUXEffect() {}

		public override void Save(BinaryWriter writer)
		{
			base.Save (writer);
			// UxId is written before UnitTags, even though the fields are declared the other way
			// round, and Load follows this write order.
			writer.Write(UxId);
			writer.Write(UnitTags);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load (reader);
			UxId = reader.Read<ProtoId>();
			UnitTags = reader.Read<BitVector64>();
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new ChangeUXEffect(owner, this);
		}
	};
	#endregion

	#region Charm Effect
	public sealed class ProtoAbilityCharmEffect : ProtoAbilityEffect
	{
		public BitVector64 UnitTags;

		public ProtoAbilityCharmEffect() { }

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			// This writes only the base fields plus the 64-bit tag set.
			writer.Write(UnitTags);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			UnitTags = reader.Read<BitVector64>();
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new RTSCharmEffect(owner, this);
		}

	};
	#endregion

	#region CritNextAttack Effect
	public sealed class ProtoAbilityCritNextAttackEffect : ProtoAbilityEffect
	{
		public bool ChargeToTarget;

		public ProtoAbilityCritNextAttackEffect() { }

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			// The flag is a single boolean that follows the base fields, and Load reads it back
			// with ReadBoolean.
			writer.Write(ChargeToTarget);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			ChargeToTarget = reader.ReadBoolean();
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new ApplyCritNextAttackEffect(owner, this);
		}
	};
	#endregion

	#region DamageEffect
	/// <summary>
	/// An ability entry that harms or heals units (negative damage = healing).
	/// </summary>
	public sealed class ProtoAbilityDamageEffect : ProtoAbilityEffect
	{
		/// <summary>
		/// The closer to target, the more damage? Normally, this is off (1.0)
		/// </summary>
		public bool DamageFalloff;

		/// <summary>
		/// In a cone shot, you don't want splash to hit things on the edges of the cone
		/// </summary>
		public FixedPointNumber ConeDotProduct = FixedPointNumber.NegativeOne;
		
		/// <summary>Rapid fire number of hits</summary>
		public int NumHits = 1;

		/// <summary/>
		public FixedPointNumber HitDelay = FixedPointNumber.Zero;

		/// <summary>Revenge % damage applied to Game Breaker Unit</summary>
		public FixedPointNumber RevengePct = FixedPointNumber.Zero;

		/// <summary>Drain Life applied to triggering Game Breaker Unit</summary>
		public FixedPointNumber StealDamage = FixedPointNumber.Zero;

		/// <summary>Creates a default attack</summary>
		public ProtoAbilityDamageEffect() {}
		
		public override void Save(BinaryWriter writer)
		{
			base.Save (writer);
			writer.Write(DamageFalloff);
			writer.Write(ConeDotProduct);
			// NumHits uses a 7-bit encoded signed integer, so small counts such as the default of
			// 1 take one byte. The fixed-point fields that follow must be read in the same
			// sequence.
			writer.Write7BitEncodedInt32(NumHits);
			writer.Write(HitDelay);
			writer.Write(RevengePct);
			writer.Write(StealDamage);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load (reader);
			DamageFalloff = reader.ReadBoolean();
			ConeDotProduct = reader.Read<FixedPointNumber>();
			NumHits = reader.Read7BitEncodedInt32();
			HitDelay = reader.Read<FixedPointNumber>();
			RevengePct = reader.Read<FixedPointNumber>();
			StealDamage = reader.Read<FixedPointNumber>();
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new RTSDamageUnitEffect(owner, this);
		}

		/// <summary>
		/// Possibly override the value with the world level data.
		/// </summary>
		public static FixedPointNumber GetDamage(FixedPointNumber damage,
														  TeamCardCachedValues cardCachedValues)
		{
			// Only a damage value of exactly zero, together with a non-null cache, gets replaced.
			// Negative values, which mean healing, and positive values are returned as they are.
			// For example, a damage of 0 with UnitValues whose output is 25 returns 25. A damage
			// of 10 returns 10. A damage of 0 with a null cache returns 0.
			if (damage == FixedPointNumber.Zero
						&& cardCachedValues != null)
			{
				// weapon damage attribute may be zero, in which case we override it with the world value
				if (cardCachedValues.UnitValues != null)
				{
					// The per-unit cached output takes priority. The card's Damage is used only
					// when UnitValues is null.
					return cardCachedValues.UnitValues.DefaultWorkOutput.Output;
				}
				else
				{
					return cardCachedValues.Card.Damage;
				}
			}

			return damage;
		}
	};
	#endregion // AttackDamage
}
