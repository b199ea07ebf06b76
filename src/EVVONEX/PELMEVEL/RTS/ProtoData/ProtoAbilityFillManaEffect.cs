/*
 * Adds no fields of its own: Save and Load only defer to the base effect, and CreateRuntimeEffect
 * yields a FillManaEffect.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityFillManaEffect : ProtoAbilityEffect
	{
		public ProtoAbilityFillManaEffect()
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
			return new FillManaEffect(owner, this);
		}
	}
}
