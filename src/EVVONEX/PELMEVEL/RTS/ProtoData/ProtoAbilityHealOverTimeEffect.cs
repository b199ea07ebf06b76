/*
 * Carries only the base effect fields: Save and Load defer to the base class, and
 * CreateRuntimeEffect builds a HealOverTimeUnitEffect.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityHealOverTimeEffect : ProtoAbilityEffect
	{
		public ProtoAbilityHealOverTimeEffect()
		{
		}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new HealOverTimeUnitEffect(owner, this);
		}
	}
}
