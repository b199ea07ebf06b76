/*
 * Describes a damage-over-time ability effect with four extra fields: the damage kind, whether the
 * amount is a percentage, an optional team override and a lingering area duration. Save appends
 * these after the base fields, Load reads them back in the same order, and CreateRuntimeEffect
 * wraps the data in a DamageOverTimeUnitEffect.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityDamageOverTimeEffect : ProtoAbilityEffect
	{
		public DamageOverTimeType DotType;
		public bool AmountIsPercent;
		public Team TeamToRelateOverride = Team.None; // Default to the RTSAbility owner's team
		public FixedPointNumber PersistantAOEDuration = FixedPointNumber.Zero;
		public ProtoAbilityDamageOverTimeEffect()
		{
		}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			writer.WritePositiveInt32((int) DotType);
			writer.Write(AmountIsPercent);
			// Team passes through sbyte on both sides, so any value in sbyte range, including
			// Team.None, round-trips through the variable-length integer.
			writer.Write7BitEncodedInt32((sbyte)TeamToRelateOverride);
			writer.Write(PersistantAOEDuration);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			DotType = (DamageOverTimeType)reader.ReadPositiveInt32();
			AmountIsPercent = reader.ReadBoolean();
			TeamToRelateOverride = (Team)(sbyte)reader.Read7BitEncodedInt32();
			PersistantAOEDuration = reader.Read<FixedPointNumber>(default(FixedPointNumber));
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new DamageOverTimeUnitEffect(owner, this);
		}
	}
}
