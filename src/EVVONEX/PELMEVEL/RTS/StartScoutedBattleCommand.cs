using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// <para>Starts the battle that was previously scouted.</para>
    /// </summary>
    public sealed class StartScoutedBattleCommand : BuilderUserCommand
    {
        //--------------------------------------------------------------------
        // Version History
        //
        // 2 - removed the map id and attack cost.  Version 1 records still carry them and they are skipped on load.
        //--------------------------------------------------------------------
        BuilderResourceCost[] mCosts = null;

        const ushort cVersion = 2;

        /// <summary>
        /// <para>For use by the serialization system.
        /// </para>
        /// </summary>
        public StartScoutedBattleCommand()
        {
        }

        /// <summary>
        /// Cost is only set once GetCosts has built the PvE cost; before that it holds the default
        /// value.
        /// </summary>
        public BuilderResourceCost Cost { get; private set; }

        /// <summary>
        /// <para>Test the current game state and determine if the command can be properly executed.</para>
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool result = true;

            // Scouting is expected to have set GeneratedBattle first; GetCosts and BuilderExecute
            // read it without a null check.
            if (builderSim.GeneratedBattle == null)
            {
                errors.ConditionallyAdd("Scouting should have created a GeneratedBattle.", true);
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
            // The cost is built once and kept in mCosts; later changes to the battle are not
            // picked up.
            if (mCosts == null)
            {
                if (builderSim.GeneratedBattle.IsPvp)
                {
                    // PvP battles have no cost here, and the null result is not cached, so every
                    // call checks again.
                    return null;
                }
                // if battle isn't null, ie someone scouted it, then start it.
                Dictionary<string, object> costData = null;

                costData = new Dictionary<string, object>();
                costData.Add("category", RTSBuilderSim.transactionType.StartPVE);

                // CostToAttack is a raw fixed-point value, so it is cast to FixedPointNumber and
                // not converted.
                int attackCostFixedPointNumber = builderSim.GeneratedBattle.OpponentData.Map.CostToAttack;
                Cost = new BuilderResourceCost(builderSim.GeneratedBattle.OpponentData.Map.ResourceToAttack, (FixedPointNumber)attackCostFixedPointNumber, costData);
                mCosts = new BuilderResourceCost[] { Cost };
            }
            return mCosts;
        }

        /// <summary>
        /// <para>Asserts if no costs could be calculated for a battle that is not PvP; else the
        /// town takes the scouted battle on: its loot is rolled.
        /// </para>
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // A missing cost for a PvE battle only asserts, and nothing is done to the sim.
            if (mCosts == null && !builderSim.GeneratedBattle.IsPvp)
            {
                BFDebug.Assert("no costs could be calculated specified");
                return;
            }

            GeneratedBattle.RollLoot(builderSim, builderSim.GeneratedBattle);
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

            // Version 1 records still hold a map id and an Int64 cost; they are read and dropped
            // to keep the stream in step.
            if (version >= 1 && version < 2)
            {
                // read old map id and cost values.
                reader.Read(default(ProtoId));
                reader.ReadInt64();
            }
        }
    }
}
