/*
 * Heal-from-damage data adds one flag, SpreadAmountToAllTargets. It defaults to true for new
 * instances, but Load always overwrites it. The runtime form is a UnitAbilityHealFromDamageEffect.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityHealFromDamageEffect : ProtoAbilityEffect
	{
		public bool SpreadAmountToAllTargets = true;

		public ProtoAbilityHealFromDamageEffect()
		{
		}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			writer.Write(SpreadAmountToAllTargets);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			SpreadAmountToAllTargets = reader.ReadBoolean();
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new UnitAbilityHealFromDamageEffect(owner, this);
		}
	}
}
