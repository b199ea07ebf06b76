/*
 * Adds one flag, InhibitsDistractorWhileActive, to the base effect data for distracting units. The
 * flag is written and read right after the base fields, and the runtime counterpart is a
 * DistractUnitEffect.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityDistractUnitEffect : ProtoAbilityEffect
	{
		public bool InhibitsDistractorWhileActive;

		public ProtoAbilityDistractUnitEffect()
		{
		}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			writer.Write(InhibitsDistractorWhileActive);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			InhibitsDistractorWhileActive = reader.ReadBoolean();
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new DistractUnitEffect(owner, this);
		}
	}
}
