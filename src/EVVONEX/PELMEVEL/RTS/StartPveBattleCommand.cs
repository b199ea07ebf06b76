/*
 * Builds and starts a PvE battle on a campaign map and charges the map's attack cost through
 * GetCosts. The command keeps only the map and quest ids and a definition name, and resolves the
 * map and quest from those ids whenever it needs them. BuilderExecute looks up the quest's
 * scripted battle definition only when both a quest and a name are present. It then generates the
 * battle and rolls loot on the battle the sim now holds. Save and Load keep the map id, the
 * definition name and the quest id in a fixed order after the version.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Pays a campaign map's attack cost and generates its battle (with a first-time battle's
    /// scripted army when a definition is given).
    /// </summary>
    public sealed class StartPveBattleCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        private ProtoId mMapId = ProtoId.Null;
        private string mDefinitionName;
        /// <summary>
        /// GetCosts builds this once, and it is not serialized, so after Load it is rebuilt on the
        /// first request.
        /// </summary>
        private BuilderResourceCost[] mCosts;

        /// <summary>
        /// For use by the serialization system.
        /// </summary>
        public StartPveBattleCommand()
        {
        }

        /// <summary>
        /// The battle on map; definitionName names a quest's PvE battle (first-time flow), and
        /// questId the quest that holds it.
        /// </summary>
        public StartPveBattleCommand(ProtoMap map, string definitionName = null, ProtoQuest quest = null)
        {
            mMapId = map != null ? map.Id : ProtoId.Null;
            mDefinitionName = definitionName;
            QuestId = quest != null ? quest.Id : ProtoId.Null;
        }

        /// <summary>
        /// Null when no quest was given, and then no battle definition is looked up.
        /// </summary>
        public ProtoId QuestId = ProtoId.Null;

        public ProtoMap Map
        {
            get { return mMapId.Proto as ProtoMap; }
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // Without a map, GetCosts has nothing to charge and BuilderExecute has nothing to
            // generate.
            if (Map == null)
            {
                errors.ConditionallyAdd("StartPveBattleCommand needs a map.", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The map's attack cost, when it has one.
        /// </summary>
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            // Returns null when the map costs nothing. Example: a map with CostToAttack 50 yields
            // one cost of 50 of its ResourceToAttack, tagged with the StartPVE category, and that
            // same array is returned on every later call.
            if (mCosts == null && Map != null && Map.CostToAttack > 0)
            {
                Dictionary<string, object> costData = new Dictionary<string, object>();
                costData.Add("category", RTSBuilderSim.transactionType.StartPVE);
                mCosts = new BuilderResourceCost[] { new BuilderResourceCost(Map.ResourceToAttack, (FixedPointNumber)Map.CostToAttack, costData) };
            }

            return mCosts;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            PveBattleDefinition definition = null;
            ProtoQuest quest = QuestId.Proto as ProtoQuest;
            // An empty name counts as no name, which matters because Save writes a null name as an
            // empty string.
            if (quest != null && !string.IsNullOrEmpty(mDefinitionName))
            {
                definition = quest.GetPveBattleDefinition(mDefinitionName);
            }

            // The third argument tells the generator whether a scripted definition was found.
            builderSim.GeneratePveBattle(Map, true, definition != null, definition, false);
            // Loot must be rolled after generation, because it reads the battle the sim has just
            // created.
            GeneratedBattle.RollLoot(builderSim, builderSim.GeneratedBattle);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(mMapId);
            // A null name is written as empty because BinaryWriter cannot write a null string, so
            // Load returns an empty string in its place.
            writer.Write(mDefinitionName ?? string.Empty);
            writer.Write(QuestId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
            mMapId = reader.Read<ProtoId>();
            mDefinitionName = reader.ReadString();
            QuestId = reader.Read<ProtoId>();
        }
    }
}
