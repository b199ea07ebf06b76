/*
 * Heal effect data adds unit tags, a percent flag and a separate set of heal relation types to the
 * base effect. Save writes them in that order after the base fields, and Load must read them in
 * the same order. The runtime form is an RTSHealUnitEffect.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityHealEffect : ProtoAbilityEffect
	{
		public BitVector64 UnitTags = default(BitVector64);
		public bool AmountIsPercent = false;
		public BitVector32 HealRelationTypes = new BitVector32();

		public ProtoAbilityHealEffect()
		{
		}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);
			writer.Write(UnitTags);
			writer.Write(AmountIsPercent);
			writer.Write(HealRelationTypes);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			UnitTags = reader.Read<BitVector64>(default(BitVector64));
			AmountIsPercent = reader.ReadBoolean();
			HealRelationTypes = reader.Read<BitVector32>(default(BitVector32));
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new RTSHealUnitEffect(owner, this);
		}
	}
}
