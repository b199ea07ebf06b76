/*
 * Starts a repair of a building, found by instance id, by queuing that building's repair task
 * command. Requirements fail only when the building exists and is busy. Execution does nothing
 * when the id resolves to no building. The id setter clears the cost cache, and the id is the only
 * field saved.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;
using EVVONEX.Core;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS {
	/// <summary>
	/// Repairs the damage done by calling a card for a temple when there is already a temple active
	/// </summary>
	public sealed class RepairTempleCommand : BuilderUserCommand {
        // Temple Errors
        public const string cTempleAlreadySet = "This temple is already the active temple";
        public const string cBuilderSimNotSet = "Builder Sim Not Set";
        public const string cGodTooWrathful = "God is too wrathful";
        public const string cTempleCurrentlyBusy = "Citizens are working here, can't switch Gods";
        public const string cTempleCurrentlySwitching = "Temple on cooldown from switching";
        public const string cBuildingLevelNotHighEnough = "Upgrade your temple to be able to unlock more gods";
		const ushort cVersion = 1;

		/// <summary>
		/// GetCosts returns this cached value as it is; the id setter resets it to null.
		/// </summary>
		BuilderResourceCost[]? mCosts = null;

		/// <summary>
		/// -1 until an id is given through the constructor, the property or Load.
		/// </summary>
		int mBuildingInstanceId = -1;

		public RepairTempleCommand(){}
		public RepairTempleCommand(int buildingInstanceId) {
			BuildingInstanceId = buildingInstanceId;
		}

		public int BuildingInstanceId {
			get {
				return mBuildingInstanceId;
			}
			set {
				mBuildingInstanceId = value;
				mCosts = null;
			}
		}

		public override BuilderResourceCost[]? GetCosts(RTSBuilderSim builderSim) {
			return mCosts;
		}
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null) {
			bool pass = true;
			var temple = builderSim.InstanceTable.GetBuildingByInstanceID(mBuildingInstanceId);
			// A missing building passes this check; execution then returns without doing anything.
			if (temple != null && temple.IsBusy == true) {
                errors.ConditionallyAdd(cTempleCurrentlyBusy);
				pass = false;
			}
			return pass;
		}
		protected override void BuilderExecute(RTSBuilderSim builderSim) {
			// The building is looked up again at execution, because the instance table can change
			// between the check and the run.
			var temple = builderSim.InstanceTable.GetBuildingByInstanceID(mBuildingInstanceId);
			if (temple == null) {
				return;
			}
			//this may take time, do as a task
			var repairTask = temple.CreateBuildingTaskCommand(RTSBuildingTask.Repairing);
			builderSim.QueueCommand(repairTask); //this would have this be processed the NEXT sim tick which currently is the feature we're expecting here
		}

		

		//load and save
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
			base.Save(registry, writer);
			writer.Write(cVersion);
			// Written as a 7-bit encoded integer and read back the same way in Load, straight into
			// the field without going through the setter.
			writer.Write7BitEncodedInt32(mBuildingInstanceId);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader) {
			base.Load(registry, reader);
			var version = reader.ReadVersion(cVersion);
			mBuildingInstanceId = reader.Read7BitEncodedInt32();
		}
	}
}
