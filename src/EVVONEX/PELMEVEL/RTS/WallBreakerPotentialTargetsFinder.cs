/*
 * Finds attack targets for a unit that goes after walls. While wall targets remain, each query
 * builds a box the unit's footprint wide, from just above the unit toward the top of the map,
 * keeps only walls and gatehouses, and returns their count. When nothing is left, a flag latches,
 * wall attacks are turned off on both the unit and the finder, and this and every later call use
 * the base query.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class WallBreakerPotentialTargetsFinder : PotentialTargetsFinder
	{
		/// <summary>
		/// Nothing in this class clears it, so once set, the wall search is skipped for the rest of
		/// the finder's life.
		/// </summary>
		bool mRanOutOfValidWallTargets;

		public WallBreakerPotentialTargetsFinder(RTSBattleSim sim, ProtoUnit protoUnit)
			: base(sim, protoUnit)
		{ }

		public override int QueryPossibleTargets(out List<int> nearList, out List<int> farList)
		{
			// Wall Targets
			nearList = mNearTargets;
			// Out parameters must be assigned on every path, including when the wall search is
			// skipped.
			farList = mFarTargets;

			if (!mRanOutOfValidWallTargets)
			{
				// Reset us to a clean state
				ClearPotentialTargetsLists();
				UpdateAbilityReference();

				nearList = mNearTargets;
				farList = mFarTargets;
				nearList.Clear();
				farList.Clear();

				if (mObjectQuery == null)
					mObjectQuery = new SimObjectQuery();
				else
					mObjectQuery.ClearOptions();

				// Ignore self and any enemy buildings that aren't walls.
				FVector2 start = Unit.Position;
				start.y += 1;	// assuming our footprint is entirely enclosed.
				// For example, with Unit.Position.y of 10 and GridHeight 64, start.y is 11 and
				// end.y is 53.
				FVector2 end = new FVector2(FixedPointNumber.Create((long)Unit.ProtoUnit.Footprint.x), Simulation.Map.GridHeight - start.y);
				mObjectQuery.ChangeTypeToBox(start, end);

				ModifyQueryWithUnitOptions(mObjectQuery);
				ModifyQueryForPossibleTargets(mObjectQuery);
				ModifyQueryPreGetObjectsInCells(mObjectQuery);

				Simulation.Grid.GetObjectsInCells(mObjectQuery, mNearTargets, null);

				// Walks backwards so that RemoveAt does not shift entries not yet visited. Ids
				// with no unit behind them stay in the list.
				for (int index = mNearTargets.Count - 1; index >= 0; --index)
				{
					RTSBattleObject battleObject = Simulation.InstanceTable.GetUnitByInstanceID(mNearTargets[index]);
					if (battleObject == null)
						continue;

					if (!battleObject.ProtoUnit.Tags[ProtoUnitTag.Wall] && !battleObject.ProtoUnit.Tags[ProtoUnitTag.GateHouse])
					{
						mNearTargets.RemoveAt(index);
					}
				}

				if (mNearTargets.Count == 0)
				{
					mRanOutOfValidWallTargets = true;
					Unit.CanAttackWalls = false;
					CanAttackWalls = false;
				}
			}

			// We might have just locked out wall targets, so don't else.
			if (mRanOutOfValidWallTargets)
			{
				// Primary targets
				base.QueryPossibleTargets(out nearList, out farList);
			}


			return mNearTargets.Count;
		}
	}
}
