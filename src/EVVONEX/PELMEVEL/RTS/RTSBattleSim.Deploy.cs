using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBattleSim
    {
        /// <summary>
        /// Works out where an ability's units may land: the map's landing zones (the whole map
        /// when it has none, or for units that deploy anywhere), less the cells under standing
        /// buildings and static obstructions. CastableAreaCells gets every open cell.
        /// </summary>
        public void BuildAbilityDeploymentCellStates(ProtoAbility ability, bool forUx = false)
        {
            ProtoMap map = Map;
            LandingCellsForDeployment.Clear();
            CastableAreaCells.Clear();

            bool anywhere = AbilityDeploysAnywhere(ability);
            if (!anywhere)
            {
                map.DeploymentSetLandZoneCells(LandingCellsForDeployment);
            }

            bool hasZones = LandingCellsForDeployment.Cardinality > 0;
            for (int index = 0; index < map.CellCountTotal; index++)
            {
                bool open = !IsCellBlockedForLanding(index);
                CastableAreaCells[index] = open;
                if (!open)
                {
                    LandingCellsForDeployment[index] = false;
                }
                else if (anywhere || !hasZones)
                {
                    LandingCellsForDeployment[index] = true;
                }
            }
        }

        /// <summary>
        /// Units of the ability may land on any open cell (the unit deploys anywhere, or its tags
        /// are in DeployAnywhereUnitTags).
        /// </summary>
        private bool AbilityDeploysAnywhere(ProtoAbility ability)
        {
            if (ability == null)
            {
                return false;
            }

            ProtoUnit unit = ability.SummonedUnit;
            if (unit == null)
            {
                return false;
            }

            if (unit.DeployAnywhere)
            {
                return true;
            }

            BitVector64 tags = unit.Tags;
            for (int bit = 0; bit < 64; bit++)
            {
                if (tags[bit] && DeployAnywhereUnitTags[bit])
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsCellBlockedForLanding(int index)
        {
            if (Grid.PathingCellObstructions[index])
            {
                return true;
            }

            MapGridCell cell = Grid[index];
            for (int i = 0; i < cell.Count; i++)
            {
                RTSBattleObject obj = cell[i] as RTSBattleObject;
                if (obj != null && obj.IsBuilding && !obj.IsDead)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The n-th open cell (no building, obstruction or unit on it) going out in rings from
        /// target, where the n-th unit of a squad lands. False when the map has no such cell.
        /// </summary>
        public bool FindLandingCell(Vec2i16 target, ProtoUnit unit, int n, out Vec2i16 cell)
        {
            ProtoMap map = Map;
            int found = 0;
            int maxRadius = System.Math.Max(map.GridWidth, map.GridHeight);
            for (int radius = 0; radius <= maxRadius; radius++)
            {
                for (int dy = -radius; dy <= radius; dy++)
                {
                    for (int dx = -radius; dx <= radius; dx++)
                    {
                        if (System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dy)) != radius)
                        {
                            continue;
                        }

                        Vec2i16 candidate = new Vec2i16(target.x + dx, target.y + dy);
                        if (!map.IsCellInGrid(candidate))
                        {
                            continue;
                        }

                        int index = map.ConvertGridCoordsToGridIndex(candidate);
                        if (IsCellBlockedForLanding(index) || Grid[index].Count > 0)
                        {
                            continue;
                        }

                        if (found == n)
                        {
                            cell = candidate;
                            return true;
                        }

                        found++;
                    }
                }
            }

            cell = Vec2i16.NegativeOne;
            return false;
        }
    }
}
