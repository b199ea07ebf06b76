/*
 * Stores the id of an ability to execute as one extra field after the base effect data, and builds
 * an ExecuteAbilityEffect from it at runtime.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityExecuteAbilityEffect : ProtoAbilityEffect
	{
		public ProtoId Ability;

		public ProtoAbilityExecuteAbilityEffect()
		{
		}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			writer.Write(Ability);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			Ability = reader.Read<ProtoId>(default(ProtoId));
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new ExecuteAbilityEffect(owner, this);
		}
	}
}
