/*
 * Adds a spatial unit search to the base effect: a SimObjectQuery owned by the effect and one
 * reusable list of target instance ids. Subclasses first call GetTargetUnitIdsContainer, which
 * creates or clears that list. They then call PrepareQueryForInvoke to set relation, team and self
 * object, then a QueryGetObjectsInCells overload to fill the list, and finally
 * AddTargetToTargetUnitIdsContainer for the direct target. Because the list is shared by the
 * effect instance, each new search discards the previous results.
 */
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public abstract class RTSBaseEffectWithQuery : RTSBaseEffect
    {
        /// <summary>
        /// Null until GetTargetUnitIdsContainer first runs; the query and add methods assume it
        /// already exists.
        /// </summary>
        private List<int> mTargetUnitIds;

        public SimObjectQuery ObjectQuery { get; private set; }

        protected RTSBaseEffectWithQuery(RTSAbility parentAbility, ProtoAbilityEffect protoEffect) : base(parentAbility, protoEffect)
        {
            ObjectQuery = new SimObjectQuery();
            ProtoAbility protoAbility = parentAbility.Proto;
            // Relation options from the ability's target restriction flags are set once here, and
            // only when a flag is set.
            if (protoAbility.UserAbilityTargetRestrictionFlags.IsNotZero)
            {
                ObjectQuery.PopulateRelationOptions(protoAbility.UserAbilityTargetRestrictionFlags);
            }
        }

        protected void PrepareQueryForInvoke(RTSBattleSim sim, RTSEffectArgs args)
        {
            SimObjectQuery query = ObjectQuery;
            query.RelationTypes = RelationTypes;
            // Spell casts take the team from the ability handle and set no self object; other
            // casts take team and self from the live source, and if the source is gone the team
            // from an earlier call is left in place.
            if (args.SourceAbilityHandle.Target == RTSAbilityHandleTarget.Spell)
            {
                query.TeamToRelate = args.SourceAbilityHandle.Team;
            }
            else
            {
                RTSBattleObject sourceObj = args.GetSource(sim);
                if (sourceObj != null)
                {
                    query.TeamToRelate = sourceObj.Team;
                    query.SelfObject = sourceObj;
                }
            }
        }

        protected bool QueryGetObjectsInCells(RTSBattleSim sim, RTSEffectArgs args, TargetSelectionShape shape)
        {
            FVector2 centerOfEffect = GetCenterOfEffect(sim, args);
            
            // Each shape element is searched as a box offset from the centre and appended to the
            // same list, so a unit covered by two boxes appears twice until the pass below.
            foreach (var element in shape.Elements)
            {
                ObjectQuery.ChangeTypeToBox(centerOfEffect + element.pos.ToFVector2(), element.size.ToFVector2());
                sim.Grid.GetObjectsInCells(ObjectQuery, mTargetUnitIds, null);
            }

            // remove duplicates
            for (int i = 0; i < mTargetUnitIds.Count; ++i)
            {
                for (int j = i + 1; j < mTargetUnitIds.Count; ++j)
                {
                    if (mTargetUnitIds[i] == mTargetUnitIds[j])
                    {
                        // Stepping j back after removal rechecks the element that shifted into
                        // that slot: for ids 4, 7, 4, 4, both later 4s are removed.
                        mTargetUnitIds.RemoveAt(j--);
                    }
                }
            }
            
            return mTargetUnitIds.Count > 0;
        }
        
        protected bool QueryGetObjectsInCells(RTSBattleSim sim, RTSEffectArgs args, FixedPointNumber radius)
        {
            FVector2 centerOfEffect = GetCenterOfEffect(sim, args);
            return QueryGetObjectsInCells(sim, centerOfEffect, radius);
        }

        protected bool QueryGetObjectsInCells(RTSBattleSim sim, FVector2 centerOfEffect, FixedPointNumber radius)
        {
            // The search is a circle of this radius; the priority filter is attached only when the
            // proto asks for it.
            ObjectQuery.ChangeTypeToRadius(centerOfEffect, radius, true);
            
            if (Proto.FilterAreaOfEffectViaAbilityTargetPriorities)
            {
                ObjectQuery.AbilityWithTargetPrioritiesFilter = mParentAbility.Proto;
            }
            
            // A nonzero return from the grid counts as success; the list keeps anything already in
            // it.
            bool result = sim.Grid.GetObjectsInCells(ObjectQuery, mTargetUnitIds, null) > 0;
            
            // The self object and priority filter are cleared after every radius search, so
            // PrepareQueryForInvoke has to run again before the next one.
            CleanupQueryAfterInvoke();
            
            return result;
        }

        protected void CleanupQueryAfterInvoke()
        {
            SimObjectQuery query = ObjectQuery;
            query.SelfObject = null;
            query.AbilityWithTargetPrioritiesFilter = null;
        }
        
        protected List<int> GetTargetUnitIdsContainer()
        {
            if (mTargetUnitIds == null)
            {
                mTargetUnitIds = new List<int>();
            }
            else
            {
                mTargetUnitIds.Clear();
            }

            return mTargetUnitIds;
        }
        
        protected bool AddTargetToTargetUnitIdsContainer(RTSBattleSim sim, RTSEffectArgs args) 
        {
            RTSBattleObject target = args.GetAliveTarget(sim);
            if (target == null)
            {
                return false;
            }

            // A target already in the list counts as added without being filtered again.
            if (mTargetUnitIds.Contains(args.TargetId))
            {
                return true;
            }

            if (!ObjectQuery.PassesQueryFilter(target))
            {
                return false;
            }
            
            mTargetUnitIds.Add(args.TargetId);
            return true;
        }

        /// <summary>
        /// Unlike the target, the source is added without passing the query filter.
        /// </summary>
        protected bool AddSourceToTargetUnitIdsContainer(RTSBattleSim sim, RTSEffectArgs args)
        {
            RTSBattleObject source = args.GetAliveSource(sim);
            if (source == null)
            {
                return false;
            }

            if (mTargetUnitIds.Contains(args.SourceId))
            {
                return true;
            }

            mTargetUnitIds.Add(args.SourceId);
            return true;
        }
    }
}
