using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Finds the objects a unit could target with its current ability: every living object of
    /// the map that passes the ability's relations and the unit's options. Near targets are the
    /// buildings and the units within perception range; far targets the moving units beyond it.
    /// </summary>
    public class PotentialTargetsFinder
    {
        protected List<int> mNearTargets = new List<int>();
        protected List<int> mFarTargets = new List<int>();
        protected SimObjectQuery mObjectQuery;
        protected ProtoAbility mAbility;
        private readonly List<int> mFound = new List<int>();

        public PotentialTargetsFinder(RTSBattleSim sim, ProtoUnit protoUnit)
        {
            Simulation = sim;
            ProtoUnit = protoUnit;
        }

        public RTSBattleSim Simulation { get; private set; }

        public ProtoUnit ProtoUnit { get; private set; }

        /// <summary>
        /// The unit the finder searches for (set by ChangeContext).
        /// </summary>
        public RTSBattleObject Unit { get; private set; }

        public Team Team
        {
            get { return Unit != null ? Unit.Team : Team.None; }
        }

        /// <summary>
        /// Walls count as targets.
        /// </summary>
        public bool CanAttackWalls { get; set; }

        /// <summary>
        /// Points the finder at a unit (again after it changed team).
        /// </summary>
        public void ChangeContext(RTSBattleObject unit)
        {
            Unit = unit;
            CanAttackWalls = unit != null && unit.CanAttackWalls;
            UpdateAbilityReference();
        }

        public void ClearPotentialTargetsLists()
        {
            mNearTargets.Clear();
            mFarTargets.Clear();
        }

        /// <summary>
        /// Takes the ability the unit is using (or its first non-passive one).
        /// </summary>
        public void UpdateAbilityReference()
        {
            RTSAbility ability = Unit != null ? Unit.CurrentAbilityUsageOrFirstNonPassiveAbility : null;
            mAbility = ability != null ? ability.Proto : null;
        }

        /// <summary>
        /// Fills the near and far lists; returns how many targets there are in all.
        /// </summary>
        public virtual int QueryPossibleTargets(out List<int> nearList, out List<int> farList)
        {
            int count = QueryPossibleTargets();
            nearList = mNearTargets;
            farList = mFarTargets;
            return count;
        }

        /// <summary>
        /// Runs the query over the whole map and splits what it finds into near and far.
        /// </summary>
        protected int QueryPossibleTargets()
        {
            ClearPotentialTargetsLists();
            UpdateAbilityReference();
            if (Unit == null)
            {
                return 0;
            }

            if (mObjectQuery == null)
            {
                mObjectQuery = new SimObjectQuery();
            }
            else
            {
                mObjectQuery.ClearOptions();
            }

            mObjectQuery.ChangeTypeToEntireMap();
            ModifyQueryWithUnitOptions(mObjectQuery);
            ModifyQueryPreGetObjectsInCells(mObjectQuery);
            Simulation.Grid.GetObjectsInCells(mObjectQuery, mFound, null);

            FixedPointNumber perception = PerceptionRange;
            FixedPointNumber perceptionSqr = perception * perception;
            for (int i = 0; i < mFound.Count; i++)
            {
                RTSBattleObject obj = Simulation.InstanceTable.GetUnitIfAlive(mFound[i]);
                if (obj == null || obj == Unit)
                {
                    continue;
                }

                bool mobile = !obj.IsBuilding && obj.MoveSpeed > FixedPointNumber.Zero;
                if (!mobile || (obj.CenterPoint - Unit.CenterPoint).SqrMagnitude() <= perceptionSqr)
                {
                    mNearTargets.Add(obj.InstanceID);
                }
                else
                {
                    mFarTargets.Add(obj.InstanceID);
                }
            }

            return mNearTargets.Count + mFarTargets.Count;
        }

        /// <summary>
        /// The distance within which a moving unit counts as near: the ability's range plus the
        /// perception margin.
        /// </summary>
        protected FixedPointNumber PerceptionRange
        {
            get
            {
                FixedPointNumber min;
                FixedPointNumber max;
                ProtoUnit.GetAttackRange(out min, out max);
                return max + RTSData.ProtoGlobals.Battle.PerceptionRangeDelta;
            }
        }

        /// <summary>
        /// The ability's relations and the unit as the query's self and team.
        /// </summary>
        protected virtual void ModifyQueryWithUnitOptions(SimObjectQuery query)
        {
            if (mAbility != null)
            {
                query.PopulateOptions(mAbility);
            }

            ModifyQueryForPossibleTargets(query);
        }

        /// <summary>
        /// Only living objects, walls only for wall attackers, never the unit itself.
        /// </summary>
        protected void ModifyQueryForPossibleTargets(SimObjectQuery query)
        {
            query.SelfObject = Unit;
            query.TeamToRelate = Team;
            query.IgnoreDead = true;
            query.IgnoreWalls = !CanAttackWalls;
        }

        /// <summary>
        /// Last changes before the cells are searched: units that cannot take damage are left out
        /// (ExcludeUnTargeted is not for this: it keeps only units some unit already targets).
        /// </summary>
        protected void ModifyQueryPreGetObjectsInCells(SimObjectQuery query)
        {
            query.ExcludeCannotTakeDamage = true;
        }
    }
}
