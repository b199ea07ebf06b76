/*
 * Defines the serialized data for one ability effect and the factory that picks the data class for
 * each effect type. Create(EffectType) builds an empty instance and sets its Type. Save writes
 * that type code first, so Create(BinaryReader) can read it back and pick the class before Load
 * fills in the remaining fields. Optional values travel as a flag plus a value, and unset values
 * are marked by sentinels. CreateRuntimeEffect then turns the loaded data into the simulation's
 * effect object.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	/// <summary>
	/// Crit settings for an effect. Modifier and Chance are written only when IsZero is false,
	/// while FreezeCrit and PoisonCrit are always written.
	/// </summary>
	public struct AbilityEffectCritValues : IStreamSerializable
	{
		public FixedPointNumber Modifier;
		public FixedPointNumber Chance;
		public bool FreezeCrit;
		public bool PoisonCrit;

		public bool ChanceIsCertain { get { return (Chance == FixedPointNumber.One); } }

		/// <summary>
		/// Counts as zero when the modifier is zero, or when chance is zero and neither freeze nor
		/// poison crit is set. For example, Modifier 0 with FreezeCrit true is still zero.
		/// </summary>
		public bool IsZero { get { return Modifier.IsZero || ((Chance.IsZero) && (!FreezeCrit) && (!PoisonCrit)); } }

		public void Save(BinaryWriter writer)
		{
			// When IsZero holds, Modifier and Chance are dropped. For example, Modifier 0 with
			// Chance 0.5 saves only the false flag, and Load then sets both values to zero.
			bool isNotZero = !IsZero;
			writer.Write(isNotZero);
			if (isNotZero)
			{
				writer.Write(Modifier);
				writer.Write(Chance);
			}
			writer.Write(FreezeCrit);
			writer.Write(PoisonCrit);
		}

		public void Load(BinaryReader reader)
		{
			bool isNotZero = reader.ReadBoolean();
			if (isNotZero)
			{
				Modifier = reader.Read<EVVONEX.Core.Math.FixedPointNumber>(default(FixedPointNumber));
				Chance = reader.Read<FixedPointNumber>(default(FixedPointNumber));
			}
			else
			{
				// Nothing was stored for Modifier and Chance, so both are cleared instead of
				// keeping whatever this instance held before.
				ResetToZero();
			}
			FreezeCrit = reader.ReadBoolean();
			PoisonCrit = reader.ReadBoolean();
		}

		public void ResetToZero()
		{
			Modifier = Chance = FixedPointNumber.Zero;
		}

		/// <summary>
		/// Keeps Chance within 0 to 1, so after clamping ChanceIsCertain is true for any value that
		/// was at or above 1.
		/// </summary>
		public void ClampChance()
		{
			Chance = FixedPointNumber.Clamp(Chance, FixedPointNumber.Zero, FixedPointNumber.One);
		}
	}

	public class ProtoAbilityEffect : IStreamSerializable
	{
		/// <summary>
		/// Save writes the numeric values of these members and Create(BinaryReader) maps them back,
		/// so reordering or inserting members changes the meaning of saved data. cMaxCount is not a
		/// real effect, and Create treats it as unknown.
		/// </summary>
		public enum EffectType
		{
			NoEffect,
			Flare,
			Damage,
			Heal,
			HealSelf,
			HealFromDamage,
			Summon,
			SpawnUnit,
			Stun,
			ApplyCritNextAttack,
			DamageOverTime,
			FireDamage,
			UnitStatMod,
			Target,
			ChangeUX,
			ChangeBehavior,
			Knockback,
			Finisher,
			Panic,
			Lifespan,
			Charm,
			ManaRegen,
			MeteorShower,
			Hurricane,
			ChainLightning,
			LightningDamage,
			HealOverTime,
			Taunt,
			AddTime,
			DeckReady,
			ChangeAbilityEntry,
			ParameterMod,
			AddMana,
			FillMana,
			UnitSetProperty,
			KillUnit,
			DistractUnit,
			SelfDestruct,
			DeployAnywhere,
			ScaleAOE,
			Perserverance,
			AttackScaledByDamage,
			ExecuteAbility,
			AddArmor,
			Tactician,
			cMaxCount
		}

		/// <summary>
		/// Maps an effect type to its data class; types with no extra fields share the base class.
		/// Unlisted types assert and return null, and Type is set only on a non-null result. Type
		/// has a private setter, so this is the only place it is assigned; subclasses built
		/// directly keep the default NoEffect.
		/// </summary>
		public static ProtoAbilityEffect Create(EffectType type)
		{
			ProtoAbilityEffect effect = null;

			switch (type)
			{
#region geometry
				case EffectType.NoEffect:
					effect = new ProtoAbilityEffect();
					break;
				case EffectType.Flare:
					effect = new ProtoAbilityEffect();
					break;
				case EffectType.Tactician:
					effect = new ProtoAbilityTacticianEffect();
					break;
				case EffectType.Target:
					effect = new ProtoAbilityEffect();
					break;
				case EffectType.DeckReady:
					effect = new ProtoAbilityEffect();
					break;
#endregion
#region units
				case EffectType.Damage:
					effect = new ProtoAbilityDamageEffect();
					break;
				case EffectType.Heal:
					effect = new ProtoAbilityHealEffect();
					break;
				case EffectType.AddArmor:
					effect = new ProtoAbilityAddArmorEffect();
					break;
				case EffectType.HealSelf:
					effect = new ProtoAbilityHealSelfEffect();
					break;
				case EffectType.HealFromDamage:
					effect = new ProtoAbilityHealFromDamageEffect();
					break;
				case EffectType.Summon:
					effect = new ProtoAbilitySummonEffect();
					break;
				case EffectType.SpawnUnit:
					effect = new ProtoAbilitySpawnUnitEffect();
					break;
				case EffectType.Stun:
					effect = new ProtoAbilityStunEffect();
					break;
				case EffectType.ApplyCritNextAttack:
					effect = new ProtoAbilityCritNextAttackEffect();
					break;
				case EffectType.Panic:
					effect = new ProtoAbilityPanicEffect();
					break;
				case EffectType.Knockback:
					effect = new ProtoAbilityKnockbackEffect();
					break;
				case EffectType.Finisher:
					effect = new ProtoAbilityFinisherEffect();
					break;
				case EffectType.DamageOverTime:
					effect = new ProtoAbilityDamageOverTimeEffect();
					break;
				case EffectType.FireDamage:
					effect = new ProtoAbilityFireDamageEffect();
					break;
				case EffectType.HealOverTime:
					effect = new ProtoAbilityHealOverTimeEffect();
					break;
				case EffectType.UnitStatMod:
					effect = new ProtoAbilityStatModEffect();
					break;
				case EffectType.ChangeUX:
					effect = new ProtoAbilityChangeUXEffect();
					break;
				case EffectType.ChangeBehavior:
					effect = new ProtoAbilityChangeBehaviorEffect();
					break;
				case EffectType.Lifespan:
					effect = new ProtoAbilityLifespanEffect();
					break;
				case EffectType.Perserverance:
					effect = new ProtoAbilityPerserveranceEffect();
					break;
				case EffectType.AttackScaledByDamage:
					effect = new ProtoAbilityAttackScaledByDamageEffect();
					break;
				case EffectType.ExecuteAbility:
					effect = new ProtoAbilityExecuteAbilityEffect();
					break;
				case EffectType.Charm:
					effect = new ProtoAbilityCharmEffect();
					break;
				case EffectType.ManaRegen:
					effect = new ProtoAbilityManaRegenEffect();
					break;
				case EffectType.MeteorShower:
					effect = new ProtoAbilityMeteorShowerEffect();
					break;
				case EffectType.Hurricane:
					effect = new ProtoAbilityHurricaneEffect();
					break;
				case EffectType.ChainLightning:
					effect = new ProtoAbilityChainLightningEffect();
					break;
				case EffectType.LightningDamage:
					effect = new ProtoAbilityLightningDamageEffect();
					break;
				case EffectType.Taunt:
					effect = new ProtoAbilityTauntEffect();
					break;
				case EffectType.AddTime:
					effect = new ProtoAbilityAddTimeEffect();
					break;
				case EffectType.ChangeAbilityEntry:
					effect = new ProtoAbilityChangeAbilityEntryEffect();
					break;
				case EffectType.ParameterMod:
					effect = new ProtoAbilityParameterModEffect();
					break;
				case EffectType.AddMana:
					effect = new ProtoAbilityAddManaEffect();
					break;
				case EffectType.FillMana:
					effect = new ProtoAbilityFillManaEffect();
					break;
				case EffectType.UnitSetProperty:
					effect = new ProtoAbilityUnitSetPropertyEffect();
					break;
				case EffectType.KillUnit:
					effect = new ProtoAbilityKillUnitEffect();
					break;
				case EffectType.DistractUnit:
					effect = new ProtoAbilityDistractUnitEffect();
					break;
				case EffectType.SelfDestruct:
					effect = new ProtoAbilitySelfDestructEffect();
					break;
				case EffectType.DeployAnywhere:
					effect = new ProtoAbilityDeployAnywhereEffect();
					break;
				case EffectType.ScaleAOE:
					effect = new ProtoAbilityScaleAOEEffect();
					break;
#endregion
				default:
					BFDebug.Assert("Need to add case for EffectType {0} in Create", type);
					break;
			}

			if(effect != null)
			{
				effect.Type = type;
			}

			return effect;
		}

		/// <summary>
		/// Reads the type code that Save writes first and returns an empty instance of the matching
		/// class, or null for an unknown code. Load does not read this code, so Load must run on
		/// the returned instance to fill in the rest.
		/// </summary>
		public static ProtoAbilityEffect Create(BinaryReader reader)
		{
			EffectType type = (EffectType) reader.Read7BitEncodedUInt32();
			return Create(type);
		}
		/// <summary>
		/// These sentinels mean the value is not set. HasAmount and HasDuration compare against
		/// them, and Save omits a value that equals its sentinel.
		/// </summary>
		public static FixedPointNumber cUndefinedAmount		{ get { return FixedPointNumber.MinValue; } }
		public static TimeSpan cUndefinedDuration			{ get { return TimeSpan.MinValue; } }

		public EffectType Type { get; private set; }
		public BitVector64 Tags											{ get { return mTags; } }
		private BitVector64 mTags;
		public BitVector32 RelationTypes = new BitVector32();
		public ProtoAbilityEffectLifeTime LifeTime;											// how long is this ability effect active
		public FixedPointNumber Radius { get { return mRadius; } }							// area of effect for ability
		public ProtoId ParentAbilityId = ProtoId.Null;
		public int EffectIndex = -1;														// the index for this effect in the TargetEffects list in the ProtoAbility
		public FixedPointNumber Amount = cUndefinedAmount;									// the amount for the ability
		public TimeSpan Duration = cUndefinedDuration;										// the duration for the ability effect
		public FixedPointNumber Chance = FixedPointNumber.One;								// the chance if this effect might happen
		public AbilityEffectCritValues Crit = new AbilityEffectCritValues();				// Crit data
		public int SelectionShapeHash;														// The hash of the selection shape used
		public bool HiddenStats;															// when using this ability, don't care about learning its stats
		public bool AmountIsPercentageOfMain = false;										// main effects can be queried as to how they compare to similar effects of abilities with the same delegate type.
		public bool FilterAreaOfEffectViaAbilityTargetPriorities = false;					// should the area of effect be filterd by target priorities of the ability? (defaultAbility attack is true)

		public bool HasAmount { get { return (Amount != cUndefinedAmount); } }
		public bool HasDuration { get { return (Duration != cUndefinedDuration); } }
		public bool ChanceIsCertain { get { return (Chance == FixedPointNumber.One); } }
		public string DebugNameString { get { return GetDebugNameString(EffectIndex, Type); } }
		public static string GetDebugNameString(int effectIndex, EffectType type) { return string.Format("Effects[#{0}-{1}]", effectIndex, type); }

		/// <summary>
		/// A negative radius means there is no radius. Save writes the value only when it is
		/// positive, so a radius of zero reads back as -1.
		/// </summary>
		protected FixedPointNumber mRadius = FixedPointNumber.NegativeOne;

		protected ProtoAbilityEffect() { }

		/// <summary>
		/// Field order here must mirror Load, with Type first because Create(BinaryReader) consumes
		/// it. Each optional value is written as a bool flag, followed by the value only when the
		/// flag is true.
		/// </summary>
		public virtual void Save(BinaryWriter writer)
		{
			writer.Write7BitEncodedUInt32((uint) Type);
			writer.Write(mTags);
			writer.Write(ParentAbilityId);
			// An index of -1 becomes 4294967295 as a uint and casts back to -1 when Load reads it.
			writer.Write7BitEncodedUInt32((uint) EffectIndex);
			writer.Write(RelationTypes);
			writer.Write7BitEncodedUInt32((uint) LifeTime);
			writer.Write(mRadius.IsPositive);
			if (mRadius.IsPositive)
			{
				writer.Write(mRadius);
			}
			writer.Write(HasAmount);
			if (HasAmount) writer.Write(Amount);
			writer.Write(HasDuration);
			if (HasDuration) writer.WriteTimeSpan(Duration);
			// The flag is true when Chance differs from 1, so the common certain case costs a
			// single byte.
			writer.Write(!ChanceIsCertain);
			if (!ChanceIsCertain) writer.Write(Chance);
			writer.Write(Crit);
			writer.Write(FilterAreaOfEffectViaAbilityTargetPriorities);
			writer.Write(HiddenStats);
			writer.Write(AmountIsPercentageOfMain);
			writer.Write(SelectionShapeHash);
		}

		/// <summary>
		/// Reading starts after the type code, which Create(BinaryReader) has already read. Each
		/// optional value falls back to its default or sentinel when its flag is false, so fields
		/// left from an earlier use of the instance do not survive.
		/// </summary>
		public virtual void Load(BinaryReader reader)
		{
			mTags = reader.Read<BitVector64>(default(BitVector64));
			ParentAbilityId = reader.Read<ProtoId>(default(ProtoId));
			EffectIndex = (int) reader.Read7BitEncodedUInt32();
			RelationTypes = reader.Read<BitVector32>(default(BitVector32));
			LifeTime = (ProtoAbilityEffectLifeTime) reader.Read7BitEncodedUInt32();
			if (reader.ReadBoolean()) mRadius = reader.Read<FixedPointNumber>(default(FixedPointNumber));
			else mRadius = FixedPointNumber.NegativeOne;
			if (reader.ReadBoolean()) Amount = reader.Read<FixedPointNumber>(default(FixedPointNumber));
			else Amount = cUndefinedAmount;
			if (reader.ReadBoolean()) Duration = reader.ReadTimeSpan();
			else Duration = cUndefinedDuration;
			if (reader.ReadBoolean()) Chance = reader.Read<FixedPointNumber>(default(FixedPointNumber));
			else Chance = FixedPointNumber.One;
			Crit = reader.Read<AbilityEffectCritValues>(default(AbilityEffectCritValues));
			FilterAreaOfEffectViaAbilityTargetPriorities = reader.ReadBoolean();
			HiddenStats = reader.ReadBoolean();
			AmountIsPercentageOfMain = reader.ReadBoolean();
			SelectionShapeHash = reader.ReadInt32();
		}

		/// <summary>
		/// Formats as the parent ability name and the type, or as "&lt;null-parent&gt;.Target" when
		/// the effect has no parent.
		/// </summary>
		public override string ToString()
		{
			string paramString = ParentAbilityId.IsNotNull ? ParentAbilityId.Name : "<null-parent>";
			return string.Format("{0}.{1}", paramString, Type);
		}

		/// <summary>
		/// Default runtime mapping for types created as the base class: DeckReady and Target get
		/// runtime effects, Flare and NoEffect yield null, and any other type asserts and returns
		/// null. Subclasses override this.
		/// </summary>
		public virtual RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			switch(Type)
			{
				case EffectType.DeckReady:
					return new DeckReadyEffect(owner, this);
				case EffectType.Flare:
					return null;
				case EffectType.NoEffect:
					return null;
				case EffectType.Target:
					return new RTSTargetEffect(owner, this);
				default:
					BFDebug.Assert("Unhandled case: {0}", Type);
					return null;
			}
		}
	}
}
