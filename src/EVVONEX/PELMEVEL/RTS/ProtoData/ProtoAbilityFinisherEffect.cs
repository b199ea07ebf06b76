/*
 * Finisher effect data: a DeathTime value stored after the base fields, with the damage taken from
 * the shared Amount. The runtime form is a FinisherEffect.
 */
using EVVONEX;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	public sealed class ProtoAbilityFinisherEffect : ProtoAbilityEffect
	{
		public FixedPointNumber DeathTime;

		/// <summary>
		/// Damage is an alias for the base Amount, so it equals cUndefinedAmount when no amount was
		/// set.
		/// </summary>
		public FixedPointNumber Damage { get { return Amount; } }

		public ProtoAbilityFinisherEffect()
		{
		}

		public override void Save(BinaryWriter writer)
		{
			base.Save(writer);

			writer.Write(DeathTime);
		}

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			DeathTime = reader.Read<FixedPointNumber>(default(FixedPointNumber));
		}

		public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
		{
			return new FinisherEffect(owner, this);
		}
	}
}
