/*
 * A debug builder command that starts a battle against the player's own base. It looks up the
 * temple building, refreshes god powers from that building's proto, logs a cheat, and then
 * generates the self-battle with SandboxMode passed through. Its requirement check always passes,
 * and it serializes only a version number.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugAttackSelfCommand : BuilderUserCommand
	{
		const ushort cVersion = 3;

		public bool SandboxMode = false;

		public DebugAttackSelfCommand()
		{
		}

		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			bool met = true;
			
			return met;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			RTSBuilderObject temple = builderSim.InstanceTable.GetBuildingByInstanceID(builderSim.AssociatedTemple);
			// templeProto stays null when no building exists under the temple instance id. The
			// null is still passed to UpdateGodPowersFromTemple, and the cheat log then records an
			// empty name.
			ProtoBuilding templeProto = null;
			if(temple != null)
				templeProto = temple.ProtoBuilding;
			
			// Update powers every time we refresh our war, so it's correct at attack-time
			builderSim.UpdateGodPowersFromTemple(templeProto);
			
			CheatStat.ForBuilder("AttackSelf", templeProto != null ? templeProto.Name : string.Empty, 0d).Log(builderSim);
			builderSim.GenerateSelfBattle(SandboxMode);
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort version = reader.ReadVersion(cVersion);

			if (version >= 1)
			{
			}
		}
	}
}
