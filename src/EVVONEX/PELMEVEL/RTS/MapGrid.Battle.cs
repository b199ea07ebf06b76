using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class MapGrid
    {
        private RTSGridPather mPather;
        private MapGridTerrain[] mDynamicTerrains;
        private MapGridTerrain[] mDynamicDefenderTerrains;

        /// <summary>
        /// The path finder over this grid (made on first use).
        /// </summary>
        public RTSGridPather Pather
        {
            get
            {
                if (mPather == null)
                {
                    mPather = new RTSGridPather(this);
                }

                return mPather;
            }
        }

        /// <summary>
        /// Where attackers of each pathable area can stand now (index UnitPathableAreas).
        /// </summary>
        public MapGridTerrain[] DynamicTerrains
        {
            get
            {
                if (mDynamicTerrains == null)
                {
                    mDynamicTerrains = CreateTerrains(false);
                }

                return mDynamicTerrains;
            }
        }

        /// <summary>
        /// Where defenders of each pathable area can stand now (their own walls let them by).
        /// </summary>
        public MapGridTerrain[] DynamicDefenderTerrains
        {
            get
            {
                if (mDynamicDefenderTerrains == null)
                {
                    mDynamicDefenderTerrains = CreateTerrains(true);
                }

                return mDynamicDefenderTerrains;
            }
        }

        private MapGridTerrain[] CreateTerrains(bool forDefenders)
        {
            MapGridTerrain[] terrains = new MapGridTerrain[(int)UnitPathableAreas.cMaxCount];
            for (int i = 0; i < terrains.Length; i++)
            {
                terrains[i] = new MapGridTerrain(this, (UnitPathableAreas)i, forDefenders);
            }

            return terrains;
        }
    }
}
