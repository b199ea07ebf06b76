using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// <para>Starts the battle at the scout location or expansion if a player is not specified.  Otherwise clears a battle.</para>
    /// </summary>
    public sealed class ScoutBattleCommand : BuilderUserCommand
    {
        //--------------------------------------------------------------------
        // Version History
        //
        // 1 - comment out mRequestCards, build a fixed scout card, and force ai raid.
        // 2 - added worldmapid to allow specifying a worldmap id to scout instead of having to determine it on the server, or when we want to scout a row that no longer exists.
        //--------------------------------------------------------------------
        BuilderResourceCost[] mCosts = null;

        const ushort cVersion = 2;

        /// <summary>
        /// Exactly one of mMapId and OpponentBfid should be set; BuilderRequirementsMet rejects
        /// both or neither.
        /// </summary>
        ProtoData.ProtoId mMapId = ProtoData.ProtoId.Null;
        public long OpponentBfid = -1;
        public int mWorldMapBattleId = -1;


        /// <summary>
        /// <para>For use by the serialization system.
        /// </para>
        /// </summary>
        public ScoutBattleCommand()
        {
        }

        /// <summary>
        /// <para> Scout a player for a pvp battle.
        /// </para>
        /// </summary>
        public ScoutBattleCommand(int worldMapBattleId, long bfid)
        {
            mWorldMapBattleId = worldMapBattleId;
            OpponentBfid = bfid;
            // A null map id marks this as the PvP form.
            mMapId = ProtoData.ProtoId.Null;
        }

        /// <summary>
        /// <para> scout a pve battle.
        /// </para>
        /// </summary>
        /// <param name="worldMapBattleId">The world map battle identifier.</param>
        /// <param name="map">The map to be scouted.</param>
        public ScoutBattleCommand(int worldMapBattleId, ProtoMap map)
        {
            BFDebug.Assert(map != null, "map == null");
            mWorldMapBattleId = worldMapBattleId;
            mMapId = map.Id;
            // -1 marks this as the PvE form.
            OpponentBfid = -1;
        }

        public ProtoMap Map
        {
            get
            {
                // The map is looked up from the id each time; a null id gives no valid map.
                return (ProtoMap)mMapId.Proto;
            }
        }
        /// <summary>
        /// <para>Test the current game state and determine if the command can be properly executed.</para>
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool result = true;

            if (mMapId.IsNull == false && OpponentBfid != -1)
            {
                errors.ConditionallyAdd("Can't specify both map and bfid.", true);
                result = false;
            }
            else if (mMapId.IsNull == true && OpponentBfid == -1)
            {
                errors.ConditionallyAdd("No map OR bfid specified.", true);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// <para>
        /// Returns the costs array (if it can be constructed).
        /// </para>
        /// </summary>
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            if (mCosts == null)
            {
                // Only PvP scouting costs anything; the cost comes from the temple level's attack
                // resource and amount.
                if (OpponentBfid != -1)
                {
                    Dictionary<string, object> costData = null;

                    costData = new Dictionary<string, object>();
                    costData.Add("category", RTSBuilderSim.transactionType.StartPVP);

                    ProtoTempleLevel templeLevel = builderSim.GetProtoTempleLevel();
                    BuilderResourceCost attackCost = new BuilderResourceCost(templeLevel.AttackResource, (FixedPointNumber)templeLevel.AttackCost, costData);
                    mCosts = new BuilderResourceCost[] { attackCost };
                }
                else
                {
                    // Scouting a PvE map has no cost, and the null result is not cached.
                    return null;
                }
            }
            return mCosts;
        }

        /// <summary>
        /// <para>Updates the god powers from the temple and generates the scouted PvE battle.
        /// </para>
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            if (mMapId.IsNull && OpponentBfid == -1)
            {
                BFDebug.Assert("no map or bfid specified");
                return;
            }

            // With no temple building the god powers are updated with a null proto.
            RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(builderSim.AssociatedTemple);
            ProtoBuilding protoBuilding = null;
            if (building != null)
            {
                protoBuilding = building.ProtoBuilding;
            }
            builderSim.UpdateGodPowersFromTemple(protoBuilding);
            
            // The PvP form only asserts; no battle is generated for it.
            if (OpponentBfid != -1)
            {
                BFDebug.Assert("No longer allowing scouting of pvp battles.  implement protoMapNodeId");
            }
            else
            {
                // The map is only generated after the god powers above have been updated from the
                // temple.
                builderSim.GeneratePveBattle((ProtoMap)mMapId.Proto, true, false, null, false);
            }

        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            // The map id and bfid are always written, even though only one form is in use.
            writer.Write(mMapId);
            writer.Write(OpponentBfid);
            writer.Write7BitEncodedInt32(mWorldMapBattleId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                mMapId = reader.Read(default(ProtoData.ProtoId));
                OpponentBfid = reader.ReadInt64();
            }
            // Version 1 records carry no world map battle id, so it stays -1 for them.
            if (version >= 2)
            {
                mWorldMapBattleId = reader.Read7BitEncodedInt32();
            }
        }
    }
}
