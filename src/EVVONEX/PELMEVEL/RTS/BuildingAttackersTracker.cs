using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Which units the defender's buildings (towers) are shooting at. An attacking unit busy with
    /// a building does not turn to a unit a tower already covers.
    /// </summary>
    public sealed class BuildingAttackersTracker
    {
        private readonly Dictionary<int, int> mBuildingTargeterCounts = new Dictionary<int, int>();

        /// <summary>
        /// targeter started targeting unit.
        /// </summary>
        public void OnUnitTargeted(RTSBattleObject unit, RTSBattleObject targeter)
        {
            if (unit == null || targeter == null || !targeter.IsBuilding)
            {
                return;
            }

            int count;
            mBuildingTargeterCounts.TryGetValue(unit.InstanceID, out count);
            mBuildingTargeterCounts[unit.InstanceID] = count + 1;
        }

        public void OnUnitUnTargeted(RTSBattleObject unit, RTSBattleObject targeter)
        {
            if (unit == null || targeter == null || !targeter.IsBuilding)
            {
                return;
            }

            int count;
            if (!mBuildingTargeterCounts.TryGetValue(unit.InstanceID, out count))
            {
                return;
            }

            if (count <= 1)
            {
                mBuildingTargeterCounts.Remove(unit.InstanceID);
            }
            else
            {
                mBuildingTargeterCounts[unit.InstanceID] = count - 1;
            }
        }

        /// <summary>
        /// Buildings targeting the unit.
        /// </summary>
        public int GetBuildingTargeterCount(RTSBattleObject unit)
        {
            int count;
            return unit != null && mBuildingTargeterCounts.TryGetValue(unit.InstanceID, out count) ? count : 0;
        }

        /// <summary>
        /// An attacker attacking a building keeps at it rather than turn to a unit a building
        /// already targets; otherwise any target may be taken.
        /// </summary>
        public bool CanAttackerTargetUnit(RTSBattleObject attacker, RTSBattleObject target)
        {
            if (attacker == null || target == null || target.IsBuilding)
            {
                return true;
            }

            bool busyWithBuilding = attacker.Target != null && attacker.Target.IsBuilding;
            return !busyWithBuilding || GetBuildingTargeterCount(target) == 0;
        }
    }
}
