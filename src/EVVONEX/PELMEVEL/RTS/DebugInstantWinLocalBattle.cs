/*
 * Debug command that wins a PvE battle on a map instantly. It generates the battle, rolls its
 * loot, computes an instant-win summary and outcome, ends the battle and raises a forced-win
 * event. Setting Map also rebuilds the single attack cost from the map's attack resource and
 * price, so the cost follows the map, including after Load. The map is serialized as a proto
 * reference after a version number.
 */
using System.IO;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class DebugInstantWinLocalBattle : BuilderUserCommand
    {
        #region Fields
        private EVVONEX.PELMEVEL.RTS.ProtoData.ProtoMap mMap = null;
        /// <summary>
        /// Derived only by the Map setter, so it stays null while no map is set.
        /// </summary>
        private BuilderResourceCost[] mCosts = null;
        #endregion

		#region Construction
        public DebugInstantWinLocalBattle()
            : base()
        {
            
        }
                          
        public DebugInstantWinLocalBattle(EVVONEX.PELMEVEL.RTS.ProtoData.ProtoMap map)
            : this()
        {
            BFDebug.Assert(map != null, "map == null");
            Map = map;
        }
        #endregion


        #region Properties
        public EVVONEX.PELMEVEL.RTS.ProtoData.ProtoMap Map
		{
			get
			{
				return mMap;
			}
			// Assigning through the property keeps mCosts matched to the map; writing mMap
			// directly would leave the cost unchanged.
			set
			{
                mMap = value;
                if (mMap != null)
                {
                    BuilderResourceCost cost = new BuilderResourceCost(mMap.ResourceToAttack, mMap.CostToAttack, null);
                    mCosts = new BuilderResourceCost[] { cost };
                }
                else
                {
                    // With no map, GetCosts returns null rather than an empty array.
                    mCosts = null;
                }
            }
		}


        private const ushort cVersion = 3;
        #endregion


        #region Methods
        /// <summary>
        /// Fails only when no map is set.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool result = true;
            if (Map == null)
            {
                errors.ConditionallyAdd("No map specified.");
                result = false;
            }

            return result;
        }


        public override BuilderResourceCost[] GetCosts(RTSBuilderSim sim)
        {
            return mCosts;
        }


        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // Without a map the command asserts and changes nothing.
            if (Map == null)
            {
                BFDebug.Assert("Map == null");
                return;
            }

            // The cheat is logged under the map's name before any battle state changes.
            var stat = EVVONEX.PELMEVEL.RTS.CheatStat.ForBuilder("InstantWinLocalBattle", Map.Name);
            stat.Log(builderSim);
            builderSim.GeneratePveBattle(Map);
            // Loot is rolled on the freshly generated battle before the outcome is computed.
            GeneratedBattle.RollLoot(builderSim, builderSim.GeneratedBattle);

            var generatedBattle = builderSim.GeneratedBattle; // The value of GenerateBattle is null after battle ends

            // Calculate outcome.
            BattleSummary summary;
            List<int> outcome;
            // Fills both out parameters, summary and outcome, which EndBattle consumes next.
            EndBattleCommand.CalculateInstaWinData(builderSim, builderSim.GeneratedBattle, out summary, out outcome, Map);

            builderSim.EndBattle(outcome, summary);

            // Reports a victory carrying the map id and the battle reference captured before
            // EndBattle.
            var battleData = new BattleCompletedEvent()
            {
                BattleSummary = summary,
                GeneratedBattle = generatedBattle,
                Victorious = true,
                MapId = Map.Id
            };

            RTSBuilderEvents.DebugForcedWin(builderSim, battleData);

            // After the forced win, the last rewarded chest is reset to -1 and both pending
            // overflow chests are cleared.
            builderSim.LastProtoChestRewarded = -1;
            builderSim.mRewardChestManager.OverflowPVPChest = null;
            builderSim.mRewardChestManager.UXChestForPVEOverflow = null;
        }


        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            // The version is written after the base data; Load reads in the same order.
            writer.Write(cVersion);

            writer.WriteProtoRef(Map);
        }


        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            var version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                // Assigned through the property so the attack cost is rebuilt on load.
                Map = reader.ReadProtoRef<EVVONEX.PELMEVEL.RTS.ProtoData.ProtoMap>();
            }

            // Only version-2 streams hold this extra integer after the map. Version 3 writes none,
            // so reading it for any other version would misalign the data that follows.
            if (version == 2)
            {
                // Unused, kept to keep saving consistent.
                reader.Read7BitEncodedInt32();
            }
        }
        #endregion
    }
}
