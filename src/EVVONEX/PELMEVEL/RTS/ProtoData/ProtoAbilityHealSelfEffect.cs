/*
 * Self-heal data adds a Delay value, serialized right after the base effect fields, and becomes an
 * RTSHealSelfEffect at runtime.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityHealSelfEffect : ProtoAbilityEffect
	{
		public FixedPointNumber Delay;

		public ProtoAbilityHealSelfEffect()
		{
		}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			writer.Write(Delay);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			Delay = reader.Read<FixedPointNumber>(default(FixedPointNumber));
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new RTSHealSelfEffect(owner, this);
		}
	}
}
