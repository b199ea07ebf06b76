/*
 * Holds a set of unit tags for the deploy-anywhere effect, serializes it right after the base
 * effect fields, and builds an AbilityDeployAnywhereEffect at runtime.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityDeployAnywhereEffect : ProtoAbilityEffect
	{
		public BitVector64 UnitTags = default(BitVector64);

		public ProtoAbilityDeployAnywhereEffect()
		{
		}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			writer.Write(UnitTags);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			UnitTags = reader.Read<BitVector64>(UnitTags);
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new AbilityDeployAnywhereEffect(owner, this);
		}
	}
}
