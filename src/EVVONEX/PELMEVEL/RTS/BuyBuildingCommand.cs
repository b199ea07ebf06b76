/*
 * Places a building card on the builder map as a player command. The card, location and gem flag
 * are properties whose setters clear the cached cost array, so GetCosts recomputes after any
 * change. Requirements compare how many buildings share the card's build-limit group against the
 * limit for the current temple level. Execution either reuses the first existing instance of the
 * card or creates a new one-star instance, then places it at the location.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;
using EVVONEX.Core;
using EVVONEX.Stats;

namespace EVVONEX.PELMEVEL.RTS {
	public sealed class BuyBuildingCommand : BuilderUserCommand {
        // Resource Err Strings
        public const string cNotValidPlacement = "Not Valid Placement";
        public static string cBuildingLimitReached = "Unlock more by upgrading your town";
        public const string cIncorrectSimulation = "Incorrect simulation type";
        public const string cBuildingLimitNotSet = "Building limit not set";

        // Level Up Strings
        public const string cPlayerLevelNotHighEnough = "Build and upgrade more buildings to increase your player rank";

        /// <summary>
        /// Version 2 added the gem flag; Load reads it only from version 2 streams and leaves it
        /// false for older ones.
        /// </summary>
        const ushort cVersion = 2;
		ProtoCard? mBuildingCard;
		Vec2i16 mLocation = Vec2i16.NegativeOne;
		bool mUseGems = false;
		/// <summary>
		/// Cached cost result; null means it has not been computed for the current card, location
		/// and gem flag.
		/// </summary>
		BuilderResourceCost[]? mCosts = null;

		public BuyBuildingCommand(){}
		public BuyBuildingCommand(ProtoCard buildingCard, Vec2i16 location) { 
			BuildingCard = buildingCard;
			Location = location;
			UseGems = false;
		}
		public BuyBuildingCommand(ProtoCard  buildingCard, FVector2 location) : this(buildingCard, location.ToVec2i16()) {
		}

		public ProtoCard? BuildingCard {
			get {
				return mBuildingCard;
			}
			set {
				mBuildingCard = value;
				mCosts = null;
			}
		}

		public Vec2i16 Location {
			get {
				return mLocation;
			}
			set {
				mLocation = value;
				mCosts = null;
			}
		}
		public bool UseGems {
			get {
				return mUseGems;
			}
			set {
				mUseGems = value;
				mCosts = null;
			}
		}
		public override BuilderResourceCost[]? GetCosts(RTSBuilderSim builderSim) {
			// With this debug flag set, no costs are reported and the cache is left untouched.
			if (builderSim.GetDebugPlayerFlag(RTSBuilderSim.DebugFlags.IgnoreBuildingRequirements)) {
				return null;
			}

			// Costs are derived from the level-1 proto of the card; when that proto is missing,
			// null is returned and nothing is cached, so the lookup repeats on the next call.
			if (mCosts == null && BuildingCard != null) {
				var proto = (ProtoBuilding?)BuildingCard.GetProtoForLvl(1);
				if (proto == null) return null;
                
                var costList = new List<BuilderResourceCost>();

                //set
                mCosts = costList.ToArray();
			}

			return mCosts;
		}

		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null) {
			// With no card, the check fails without adding any error message.
			if (BuildingCard == null) return false;
			bool pass = true;

			var buildingProto = BuildingCard.GetProtoForLvl(1) as ProtoBuilding;

			var buildLimitProto = (ProtoBuildLimits?)buildingProto.BuildLimitId.Proto;
			var templeLvl = builderSim.GetTempleLevel();
			var currentInGame = buildLimitProto != null ? builderSim.GetBuildingsOfLimitId(buildLimitProto.Id).Count : 0;
			// Example: a limit of 3 at the current temple level with 3 buildings of that limit
			// group already placed fails, since 3 <= 3; with 2 placed it passes. A building with
			// no build-limit proto is never limited here.
			if (buildLimitProto != null && buildLimitProto.BuildingLimitForLevel(templeLvl) <= currentInGame) {
				errors.ConditionallyAdd(cBuildingLimitReached);
				pass = false;

			}
			
			return pass;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim) {
			StatsTracking.BumpEventID();

			var costs = GetCosts(builderSim);
			if ( UseGems && costs != null && costs.Length > 0) {
				var cost = costs[0]; //only handling one right now
				if (cost != null) {
				}
			}

			// Looks up an existing instance of the card so that an unplaced copy can be reused
			// instead of adding another.
			var instance = builderSim.CardManager.GetFirstInstanceofProtoID(BuildingCard.Id);

			var ignoreRequierments = true;
			if (builderSim.GetDebugPlayerFlag(RTSBuilderSim.DebugFlags.IgnoreBuildingRequirements)) {
				ignoreRequierments = false;
			}

			// A new instance is made when none exists or when the first one is already tied to
			// placed buildings; only an instance with no associated ids is reused.
			if (instance == null || instance.AssociatedInstanceIds.Count > 0) {
				// no current instances, create new one
				var newInstance = new RTSCardInstanceData(BuildingCard.Id);
				// The new instance starts at star level 1 and is added to the card manager before
				// PlaceBuildingCard refers to it by card id.
				newInstance.SetStar(1, builderSim);
				builderSim.CardManager.AddCardInstance(newInstance);
				builderSim.PlaceBuildingCard(newInstance.CardId, true, Location.ToFVector2(), shouldConstruct: ignoreRequierments);
				instance = newInstance as RTSCardInstanceData;
			}
			else {
				//only consume one instance even if there are multiple instances of this card in the sim
				builderSim.PlaceBuildingCard(instance.CardId, true, Location.ToFVector2(), shouldConstruct: ignoreRequierments);
			}
		}

		//load and save
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
			base.Save(registry, writer);
			writer.Write(cVersion);
			// Only the card's id is stored. Load resolves it back to the proto. The location is
			// written as an FVector2 and converted back to Vec2i16 on load.
			writer.Write(BuildingCard.Id);
			writer.Write(Location.ToFVector2());
			writer.Write(UseGems);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader) {
			base.Load(registry, reader);
			var version = reader.ReadVersion(cVersion);
			if (version >= 1) {
				var protoId = reader.Read(default(ProtoId));
				// Assigning through the properties also clears any cached costs for the loaded
				// values.
				BuildingCard = (ProtoCard?)protoId.Proto;
				Location = reader.Read(new FVector2()).ToVec2i16();
			}
			if (version >= 2) {
				UseGems = reader.ReadBoolean();
			}
		}
	}
}
