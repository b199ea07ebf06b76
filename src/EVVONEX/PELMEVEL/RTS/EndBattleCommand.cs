/*
 * Applies a battle's result to the town by handing the summary and the claimed loot ids to the
 * sim's EndBattle. It does so only once the requirement confirms there is a generated battle and a
 * summary. CalculateInstaWinData builds both inputs for a battle won without fighting, so its
 * output can go straight to the constructor. After the base data and a version, the summary is
 * streamed through the registry and the loot ids as a list.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Brings a finished battle home: the town gets the summary's loot, rewards, experience,
    /// trophies and campaign progress, and the generated battle is cleared.
    /// </summary>
    public sealed class EndBattleCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public BattleSummary Summary;
        public List<int> ClaimedLootIds = new List<int>();

        /// <summary>
        /// For use by the serialization system.
        /// </summary>
        public EndBattleCommand()
        {
        }

        public EndBattleCommand(BattleSummary summary, List<int> claimedLootIds)
        {
            Summary = summary;
            // The list is copied, so later changes to the caller's list do not reach the command,
            // and null keeps the empty list.
            if (claimedLootIds != null)
            {
                ClaimedLootIds = new List<int>(claimedLootIds);
            }
        }

        /// <summary>
        /// The summary of a battle won outright (every building destroyed, every star), and every
        /// reward item of the battle claimed, without fighting it.
        /// </summary>
        public static void CalculateInstaWinData(RTSBuilderSim builderSim, GeneratedBattle battle, out BattleSummary summary, out List<int> outcome, ProtoMap map)
        {
            summary = new BattleSummary();
            outcome = new List<int>();
            // A null battle yields an empty summary and an empty outcome rather than an exception.
            if (battle == null)
            {
                return;
            }

            summary.OpponentData = battle.OpponentData;
            summary.Attacker = battle.Attacker;
            summary.Defender = battle.OpponentData != null ? battle.OpponentData.User : null;
            summary.EndArmy = battle.AttackerArmy;
            summary.PreviousBestStar = battle.BestStarRatingBefore;

            if (battle.OpponentData != null)
            {
                // Buildings are counted in a first pass so that InitialBuildingCount is final
                // before AddDestroyedBuilding divides by it. Both passes skip walls, decorations,
                // expansion blockers and entries without a proto, so 10 buildings with 2 walls and
                // 1 decoration give 7.
                for (int i = 0; i < battle.OpponentData.Buildings.Count; i++)
                {
                    RTSBuilderObject building = battle.OpponentData.Buildings[i];
                    if (building != null && building.ProtoBuilding != null && !building.IsWall && !building.IsDecoration && !building.IsExpansionBlocker)
                    {
                        summary.InitialBuildingCount++;
                    }
                }

                for (int i = 0; i < battle.OpponentData.Buildings.Count; i++)
                {
                    RTSBuilderObject building = battle.OpponentData.Buildings[i];
                    if (building != null && building.ProtoBuilding != null && !building.IsWall && !building.IsDecoration && !building.IsExpansionBlocker)
                    {
                        summary.AddDestroyedBuilding(building.Proto.Id);
                    }
                }

                // The opponent's whole gold and wood stock counts as looted.
                summary.GoldLooted = battle.OpponentData.Resources.Gold.ToInt();
                summary.WoodLooted = battle.OpponentData.Resources.Wood.ToInt();
            }

            ProtoMap starMap = map ?? (battle.OpponentData != null ? battle.OpponentData.Map : null);
            // The map passed in wins over the opponent's. A map with no star conditions, or no map
            // at all, gives 3 stars.
            summary.Stars = starMap != null && starMap.StarConditions.Count > 0 ? starMap.StarConditions.Count : 3;
            summary.AttackerWins = true;
            summary.EarnedVictoryPoints = summary.Stars;
            // Set to one outright, whatever AddDestroyedBuilding left it at.
            summary.DamagePercent = FixedPointNumber.One;
            summary.WinningBFID = summary.Attacker != null ? summary.Attacker.BFID : -1;
            if (battle.IsPvE && starMap != null)
            {
                // The first XP reward applies when the player had no stars on this battle before,
                // and the secondary one otherwise.
                summary.XpEarned = (FixedPointNumber)(battle.BestStarRatingBefore <= 0 ? starMap.PlayerXPReward : starMap.SecondaryPlayerXPReward);
            }
            else if (battle.OpponentData != null)
            {
                // This branch is reached by any battle that is not PvE with a map, so a PvE battle
                // without a map but with opponent data also gets a trophy delta.
                summary.TrophyDelta = battle.OpponentData.GetAttackerTrophyDelta(summary.Stars, summary.DamagePercent);
            }

            // Every reward id in the battle's LootMap is claimed.
            outcome.AddRange(battle.LootMap.Keys);
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            if (builderSim.GeneratedBattle == null)
            {
                errors.ConditionallyAdd("No battle to end.", true);
                return false;
            }

            if (Summary == null)
            {
                errors.ConditionallyAdd("No battle summary.", true);
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.EndBattle(ClaimedLootIds, Summary);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            registry.Write(writer, Summary);
            writer.WriteList(ClaimedLootIds);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
            Summary = registry.Read<BattleSummary>(reader);
            ClaimedLootIds = reader.ReadList(new List<int>());
        }
    }
}
